/*
 * Spectra attached to a particle. Each has a file name, a material string and a database search
 * result holding SpectrumHQI and three GUIDs identifying the database, sample and spectrum.
 */
namespace ElvoTra.ParticleScout.ZeissImportExport
{
    public class Spectrum
    {
        public string SpectrumFileName { get; set; }
        public string SpectrumMaterial { get; set; }
        public DatabaseSearchResult DatabaseSearchResult { get; set; }
    }

    public class DatabaseSearchResult
    {
        public double SpectrumHQI { get; set; }
        public ZeissDatabaseIdentifier DatabaseIdentifier { get; set; }
    }

    public class ZeissDatabaseIdentifier
    {
        public System.Guid DatabaseID { get; set; }
        public System.Guid SampleID { get; set; }
        public System.Guid SpectrumID { get; set; }
    }
}
