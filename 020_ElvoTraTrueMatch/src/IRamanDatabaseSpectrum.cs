/*
 * Read view of one stored spectrum: its id, its excitation wavelength, and its data of a chosen
 * kind, or null.
 */
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public interface IRamanDatabaseSpectrum : IGetModifiableInterface<IModifiableRamanDatabaseSpectrum>
    {
        double ExcitationWavelength { get; }
        System.Guid SpectrumId { get; }

        DatabaseSpectrum GetSpectralDataOrNull(DatabaseSpectrumKind aSpectrumKind);
    }
}
