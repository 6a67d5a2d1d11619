/*
 * Stores one sample-property report entry as three strings, each defaulting to empty.
 * ReportSettings builds these from SamplePropertyReportEntryVM instances and back.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    [ElvoTraSave("9E2DE2AC-B7F7-4573-9A7C-8115987E6D44")]
    public class SamplePropertyReportEntryConfig
    {
        [ElvoTraSave("72ADB3A6-435E-410E-9F35-E3546534AFAB")]
        public string DisplayString = "";

        [ElvoTraSave("286B4E58-C782-4D5B-8CCF-572D24D2A9EA")]
        public string KeyNames = "";

        [ElvoTraSave("D6C3026E-B08C-49C7-AA33-153F64CFBFE9")]
        public string EmptyString = "";
    }
}
