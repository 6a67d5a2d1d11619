/*
 * Read view of one database sample: its info, category membership, spectrum count, spectra as
 * objects or as ids, and custom properties. GetSpectralDataByID returns the raw data of one
 * DatabaseSpectrumKind for a spectrum id, whereas GetSpectrumByID returns the spectrum object
 * itself.
 */
using System.Collections.Generic;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public interface IRamanDatabaseSample : IGetModifiableInterface<IModifiableRamanDatabaseSample>
    {
        DatabaseSampleInfo SampleInfo { get; }
        ICollection<SampleCategory> GetCategoryMembership();

        ulong SpectraCount { get; }
        ICollection<IRamanDatabaseSpectrum> GetSpectra();

        ICollection<System.Guid> GetSpectraIDs();
        IRamanDatabaseSpectrum GetSpectrumByID(System.Guid aSpectrumId);
        DatabaseSpectrum GetSpectralDataByID(System.Guid aSpectrumId, DatabaseSpectrumKind aSpectrumKind);

        ICustomPropertyReader GetPropertyReader();
    }
}
