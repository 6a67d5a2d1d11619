/*
 * Holds one immutable set of naming inputs, created by ProjectManagerObjectNaming and consumed by
 * ObjectDataNameCreator.Create. The constructor's id argument becomes Counter.
 */
namespace ElvoTra.COM.Miscellaneous
{
    public class ProjectManagerObjectNamingParameter
    {
        public ProjectManagerObjectNamingParameter(string sampleName, int id, string formatText, string delimiter)
        {
            SampleName = sampleName;
            Counter = id;
            FormatText = formatText;
            Delimiter = delimiter;
        }

        public string SampleName { get; }

        public int Counter { get; }

        public string FormatText { get; }

        public string Delimiter { get; }
    }
}
