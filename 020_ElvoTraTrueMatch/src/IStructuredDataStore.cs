/*
 * Returns StructuredDataStoreInformation that describes a structured data store.
 */
namespace ElvoTra.TrueMatch
{
    public interface IStructuredDataStore
    {
        StructuredDataStoreInformation GetStoreInformation();
    }
}
