/*
 * Delegate that builds a database spectrum object over a spectrum accessor.
 */
namespace ElvoTra.TrueMatch
{
    public delegate IRamanDatabaseSpectrum IDatabaseSpectrumFactory(IRamanDatabaseSpectrumAccessor aSpectrumAccessor);
}
