/*
 * Low-level storage access for one spectrum: its excitation wavelength and id, plus reading,
 * writing or deleting its data per DatabaseSpectrumKind, with IsModifiable exposed alongside.
 */
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public interface IRamanDatabaseSpectrumAccessor
    {
        bool IsModifiable { get; }

        double GetExcitationWavelength();
        System.Guid GetSpectrumId();

        void WriteRamanData(DatabaseSpectrum aData, DatabaseSpectrumKind aSpectrumKind);
        DatabaseSpectrum ReadRamanData(DatabaseSpectrumKind aSpectrumKind);
        void DeleteRamanData(DatabaseSpectrumKind aSpectrumKind);
    }
}
