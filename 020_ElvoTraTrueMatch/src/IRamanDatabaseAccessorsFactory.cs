/*
 * Creates the low-level accessors for a sample, for a spectrum within a sample, or for a
 * custom-property set, each keyed by string ids.
 */
namespace ElvoTra.TrueMatch
{
    public interface IRamanDatabaseAccessorsFactory
    {
        IRamanDatabaseSampleAccessor CreateSampleAccessor(string aSampleId);
        IRamanDatabaseSpectrumAccessor CreateSpectrumAccessor(string aSampleId, string aSpectrumId);
        IRamanDatabaseCustomPropertiesAccessor CreatePropertiesAccessor(string aPropertiesId);
    }
}
