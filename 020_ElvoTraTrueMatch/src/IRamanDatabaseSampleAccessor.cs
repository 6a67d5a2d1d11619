/*
 * Low-level storage access for one sample, using plain get and set calls for its name, id,
 * spectra, custom properties and category membership. Spectra are added, fetched and removed by
 * Guid and are handed out as IRamanDatabaseSpectrumAccessor objects. IsModifiable is exposed
 * alongside these calls.
 */
using System;
using System.Collections.Generic;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public interface IRamanDatabaseSampleAccessor
    {
        bool IsModifiable { get; }

        void SetSampleName(string aName);
        string GetSampleName();
        Guid GetSampleID();
        IRamanDatabaseSpectrumAccessor AddSpectrum(System.Guid aSpectrumId);
        IRamanDatabaseSpectrumAccessor GetSpectrum(System.Guid aSpectrumId);
        void RemoveSpectrum(System.Guid aSpectrumId);
        ICollection<System.Guid> GetSpectraIDs();

        IRamanDatabaseCustomPropertiesAccessor GetPropertiesAccessor();

        void AddToCategory(Guid aCategoryId);
        void RemoveFromCategory(Guid aCategoryId);
        ICollection<SampleCategory> GetCategoryMembership();
    }
}
