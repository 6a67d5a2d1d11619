/*
 * Write access to one database sample: rename it, add or delete spectra, change its category
 * membership and edit its custom properties. AddSpectralData takes a DatabaseSpectrumKind that
 * selects which stored form the data is written as.
 */
using ElvoTra.TrueMatch.Contracts;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public interface IModifiableRamanDatabaseSample : IRamanDatabaseSample, IGetModifiableInterface<IModifiableRamanDatabaseSample>
    {
        void SetSampleName(string aName);
        void AddSpectralData(DatabaseSpectrum aSpectralData, DatabaseSpectrumKind aSpectrumKind);
        void DeleteSpectrum(System.Guid aSpectrumID);


        // Category handling
        void AddSampleToCategory(System.Guid aCategoryID);
        void RemoveSampleFromCategory(System.Guid aCategoryID);
        ICustomPropertyModifier GetPropertyModifier();
    }
}
