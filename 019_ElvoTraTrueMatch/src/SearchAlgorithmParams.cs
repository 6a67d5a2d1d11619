/*
 * Bundles the inputs one search run needs: search settings, database spectra, progress sink and
 * cancellation token. The constructor stores them unchecked, and the struct's properties are
 * read-only.
 */
using System;
using System.Threading;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public struct SearchAlgorithmParams
    {
        public SearchAlgorithmParams(SearchInformation aSearchInfo, DatabaseSetsForSearch aDatabaseSpectra, IProgress<IProgressReportPercentage> aProgressPercentage, CancellationToken aCancellationToken)
        {
            SearchInfo = aSearchInfo;
            DatabaseSpectra = aDatabaseSpectra;
            ProgressPercentage = aProgressPercentage;
            CancellationToken = aCancellationToken;
        }

        public SearchInformation SearchInfo { get; }

        public DatabaseSetsForSearch DatabaseSpectra { get; }

        public IProgress<IProgressReportPercentage> ProgressPercentage { get; }

        public CancellationToken CancellationToken { get; }
    }
}
