/*
 * Declares how search spectra are obtained from the configured databases. It gives counts of
 * configured, search-used and loaded databases, and returns prepared or unprepared spectra in
 * bulk, per database ID or per identifier. It also returns the original arbitrarily spaced
 * spectrum for an identifier.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public interface IDatabaseSpectraProvider
    {
        int NumConfiguredDatabases { get; }
        int NumDatabasesUsedForSearch { get; }
        int NumLoadedDatabases { get; }

        /// <summary>
        /// The progress reporters and the nullable cancellation token are optional; all of them
        /// default to null.
        /// </summary>
        List<SetNumberAndRamanData> GetAllPreparedSearchSpectra(int aNumSets, SearchInformation aSearchInformation, IProgress<IProgressReportPercentage> aProgressSteps = null, IProgress<string> aProgressText = null, CancellationToken? ct = default);

        List<EquidistantRamanSpectrum> GetAllOriginalSearchSpectra();
            
        ICollection<EquidistantRamanSpectrum> GetUnpreparedSearchSpectraByDatabase(Guid aDatabaseID, IProgress<IProgressReportPercentage> aProgressSteps = null, IProgress<string> aProgressText = null, CancellationToken? ct = default);

        EquidistantRamanSpectrum GetUnpreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(DatabaseIdentifier aIdentifier);

        EquidistantRamanSpectrum GetPreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(SearchInformation aSearchInfo, DatabaseIdentifier aIdentifier);

        ArbitrarySpacedRamanSpectrumDB GetOriginalSpectrumByIdentifierOrNull(DatabaseIdentifier aIdentifier);
    }
}
