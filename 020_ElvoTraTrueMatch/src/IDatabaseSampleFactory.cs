/*
 * Delegate that builds a modifiable sample object over a sample accessor.
 */
namespace ElvoTra.TrueMatch
{
    public delegate IModifiableRamanDatabaseSample IDatabaseSampleFactory(IRamanDatabaseSampleAccessor aSampleAccessor);
}
