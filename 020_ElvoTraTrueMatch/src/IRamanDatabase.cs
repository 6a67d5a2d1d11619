/*
 * Read access to a Raman database: its info, spectra of one DatabaseSpectrumKind singly or in
 * bulk, samples by Guid or all at once, and sample categories with or without counts. Bulk calls
 * accept optional progress reporting and cancellation, and the OrNull lookups return null when
 * nothing is found. ApplySampleCategoryFilter takes the categories of interest as a collection of
 * Guids.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public interface IRamanDatabase : IGetModifiableInterface<IModifiableRamanDatabase>
    {
        DatabaseInfo DatabaseInfo { get; }
        ICollection<DatabaseSpectrum> GetRamanData(DatabaseSpectrumKind aSpectrumKind, IProgress<IProgressReportPercentage> aProgress = null, CancellationToken? ct = null);
        DatabaseSpectrum GetRamanDataByIDOrNull(DatabaseIdentifier aIdentifier, DatabaseSpectrumKind aSpectrumKind);
        IRamanDatabaseSample GetSampleByIDOrNull(Guid aSampleID);
        ICollection<IRamanDatabaseSample> GetAllSamples(IProgress<IProgressReportPercentage> aProgress = null, CancellationToken? ct = null);

        // Category handling
        ICollection<SampleCategory> GetSampleCategories();
        ICollection<SampleCategoryWithCount> GetSampleCategoriesAndCount();

        void ApplySampleCategoryFilter(ICollection<Guid> CategoriesOfInterest);
    }
}
