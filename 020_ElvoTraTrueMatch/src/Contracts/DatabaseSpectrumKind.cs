/*
 * Selects which stored form of a database spectrum to read, write or delete.
 */
namespace ElvoTra.TrueMatch.Contracts
{
    public enum DatabaseSpectrumKind
    {
        EquidistantSearchSpectrum,
        ArbitrarySpacedOriginalSpectrum
    }
}
