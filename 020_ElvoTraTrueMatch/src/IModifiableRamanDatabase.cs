/*
 * Write access to a Raman database, extending the read interface with adding, fetching and
 * removing samples and with managing sample categories. Samples are added and removed by Guid but
 * fetched singly by DatabaseIdentifier. Bulk retrieval accepts optional progress reporting and
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public interface IModifiableRamanDatabase : IRamanDatabase, IGetModifiableInterface<IModifiableRamanDatabase>
    {
        IModifiableRamanDatabaseSample AddSample(Guid SampleId, string SampleName);
        IModifiableRamanDatabaseSample GetModifiableSample(DatabaseIdentifier aIdentifier);
        ICollection<IModifiableRamanDatabaseSample> GetAllModifiableSamples(IProgress<IProgressReportPercentage> aProgress = null, CancellationToken? ct = null);
        void RemoveSample(Guid aSampleID);

        // Category handling
        void AddSampleCategory(SampleCategory aCategory);
        void RemoveSampleCategory(Guid aCategoryID);
    }
}
