using System.Collections.Generic;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    /// <summary>
    /// A spectrum read by one of the importers; X is in nm, MetaData holds the header values
    /// the format carries.
    /// </summary>
    public class ImportedSpectrum
    {
        public ImportedSpectrum(string aCaption, float[] aYData, double[] aXDataNanometer, double aExcitationWavelength, Dictionary<string, object> aMetaData)
        {
            Caption = aCaption;
            YData = aYData;
            XDataNanometer = aXDataNanometer;
            ExcitationWavelength = aExcitationWavelength;
            MetaData = aMetaData;
        }

        public string Caption { get; }
        public float[] YData { get; }
        public double[] XDataNanometer { get; }
        public double ExcitationWavelength { get; }
        public IReadOnlyDictionary<string, object> MetaData { get; }
    }
}
