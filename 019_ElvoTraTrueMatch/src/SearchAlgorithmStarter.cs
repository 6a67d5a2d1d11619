/*
 * Runs a full search and supports the later comparison view. StartSearch validates the mask, then
 * loads the database sets, or for a self search uses the search spectra themselves. It picks an
 * algorithm from the SearchKind, runs it, rescales every HQI into 0..1, and builds a summary line
 * with the elapsed time and the overlap rejections. One cancellation token, taken from the
 * progress object, is shared by loading and searching. The same file holds the set container
 * passed to the algorithms, the exceptions thrown when preconditions fail, the SearchInformation
 * snapshot of the search options, and SearchKind helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public static class SearchAlgorithmStarter
    {
        public static CombinedSearchResult StartSearch(IDatabaseSpectraProvider aDatabaseSpectraProvider, SearchInformation aSearchInfo, ICombinedProgress aProgress)
        {
            Logger.LogWithCall(aSearchInfo.SearchKind.ToString());

            // The mask is checked before any spectra are loaded, so an unusable mask fails without
            // loading work.
            checkWrongSearchRegion(aSearchInfo);

            // Started before loading, so the reported time includes loading as well as the search.
            var sw = Stopwatch.StartNew();

            var ct = aProgress.GetOrCreateCTS().Token;

            var databaseSpectraForSearch = getDatabaseSpectra(aDatabaseSpectraProvider, aSearchInfo, aProgress.MainText, aProgress.Percentage, ct);

            aProgress.MainText.Report("Calculating Search ...");

            var searchAlgorithm = GetSearchAlgorithm(aSearchInfo.SearchKind);

            var searchParams = new SearchAlgorithmParams(aSearchInfo, databaseSpectraForSearch, aProgress.Percentage, ct);

            var aSearchAlgorithmResult = searchAlgorithm.CalculateSearch(searchParams);

            // Runs on the finished lists, so min and max cover every search spectrum's results
            // together.
            normalizeHQI(aSearchAlgorithmResult.ResultLists, aSearchInfo.HQIAlgorithm);

            var infoString = getInfoString(aSearchInfo.SearchKind, sw, aSearchAlgorithmResult);

            return new CombinedSearchResult(aSearchInfo, aSearchAlgorithmResult, infoString);
        }

        /// <summary>
        /// Throws when the mask has no extents, or when the extents are narrower than the minimum
        /// overlap. E.g. extents 400–1800 give Diff 1400, and a MinimumOverlap of 1500 throws.
        /// </summary>
        private static void checkWrongSearchRegion(SearchInformation aSearchInfo)
        {
            DoubleRange? masRange = aSearchInfo.SearchMask.GetExtentsOrNull();

            if (masRange == null)
            {
                throw new MaskRangeNotValidException("Your search mask is empty");
            }
            else if (masRange.Diff < aSearchInfo.MinimumOverlapWavenumbers)
            {
                throw new MaskRangeNotValidException("Your search mask must be larger than your Minimum Overlap [1/cm] !");
            }
        }

        /// <summary>
        /// Picks the algorithm from the same SearchKind used for the search, so the comparison
        /// follows that algorithm's steps.
        /// </summary>
        public static ComparisonResult? GetComparisonSpectraOrNull(IDatabaseSpectraProvider aDatabaseSpectraProvider, SearchInformation aSearchInfo, SearchResultVM aResult)
        {
            var aSearchAlgorithm = GetSearchAlgorithm(aSearchInfo.SearchKind);

            return aSearchAlgorithm.GetComparisonSpectraOrNull(aDatabaseSpectraProvider, aSearchInfo, aResult);
        }

        private static DatabaseSetsForSearch getDatabaseSpectra(IDatabaseSpectraProvider aDatabaseSpectraProvider, SearchInformation aSearchInfo, IProgress<string> aStringProgress, IProgress<IProgressReportPercentage> aProgressPercentage, CancellationToken ct)
        {
            checkIfDatabaseIsSelectedForSearch(aSearchInfo.SearchKind, aDatabaseSpectraProvider);

            aStringProgress.Report("Loading Spectra ...");

            DatabaseSetsForSearch simpleOrDemixDatabases;

            // A self search compares the search spectra with each other, so a new list of the same
            // spectra serves as the main set.
            if (aSearchInfo.SearchKind == SearchKind.Self)
            {
                simpleOrDemixDatabases = new DatabaseSetsForSearch(aSearchInfo.SearchSpectrumListEqui.ToList());
            }
            else
            {
                var numSets = aSearchInfo.SearchKind.GetNumComponents();

                // All spectra are loaded once and then split by the UsedInSet flags. Each filter
                // runs on its own, so a spectrum flagged for several sets appears in each of them.
                // All three filters run even for a one-component search.
                var allSpectra = aDatabaseSpectraProvider.GetAllPreparedSearchSpectra(numSets, aSearchInfo, aProgressPercentage, aStringProgress, ct);

                //tell the reporter that we are not using percentage 
                aProgressPercentage.Report(null);

                simpleOrDemixDatabases = new DatabaseSetsForSearch(allSpectra.Where(x => x.UsedInSet1).Select(x => x.RamanData).ToList());
                simpleOrDemixDatabases.DatabaseSpectraSecond = allSpectra.Where(x => x.UsedInSet2).Select(x => x.RamanData).ToList();
                simpleOrDemixDatabases.DatabaseSpectraThird = allSpectra.Where(x => x.UsedInSet3).Select(x => x.RamanData).ToList();
            }

            // A parent result supplies the IDs of its first two sub-items, so it needs at least
            // two. Any other result supplies only its own ID as the first part. Either lookup may
            // return null.
            if (aSearchInfo.SearchKind.GetNumComponents() > 1 && aSearchInfo.ResultForMultiSearchOrNull != null) //ResultForMultiSearch is only used for recalculate
            {
                SearchResultVM result = aSearchInfo.ResultForMultiSearchOrNull;

                DatabaseIdentifier firstPartOfMulti;
                DatabaseIdentifier? secondPartOfMulti = null;

                if (result.IsParent)
                {
                    firstPartOfMulti = result.SubItems[0].DatabaseResultID;
                    secondPartOfMulti = result.SubItems[1].DatabaseResultID;
                }
                else
                {
                    firstPartOfMulti = result.DatabaseResultID;//this is a problem if requested search spectrum  is a sub-item
                }
                simpleOrDemixDatabases.FirstSpectrumForMultiSearch = aDatabaseSpectraProvider.GetPreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(aSearchInfo, firstPartOfMulti);

                if (secondPartOfMulti != null)
                {
                    simpleOrDemixDatabases.SecondSpectrumForMultiSearch = aDatabaseSpectraProvider.GetPreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(aSearchInfo, secondPartOfMulti);
                }
            }

            // Checked after loading, so a cancel during loading stops before validation and
            // logging.
            ct.ThrowIfCancellationRequested();

            // Only the main set is required to be non-empty; the second and third sets may be
            // empty or null.
            checkDatabaseHasEnoughSpectraForSimpleOrDemixSearch(simpleOrDemixDatabases);

            logDatabaseSets(simpleOrDemixDatabases, aSearchInfo.SearchKind);

            return simpleOrDemixDatabases;
        }

        /// <summary>
        /// Self searches need no database. Otherwise the checks run in the order configured,
        /// loaded, selected, and the first count that is zero decides the exception.
        /// </summary>
        private static void checkIfDatabaseIsSelectedForSearch(SearchKind aSearchKind, IDatabaseSpectraProvider aSpectraProvider)
        {
            if (aSearchKind == SearchKind.Self)
            {
                return;
            }

            if (aSpectraProvider.NumConfiguredDatabases == 0)
            {
                throw new DatabaseNotReadyException("No Database found. Use the Database Manager to create or load a database.");
            }

            if (aSpectraProvider.NumLoadedDatabases == 0)
            {
                throw new DatabaseNotReadyException("No Database loaded.");
            }

            if (aSpectraProvider.NumDatabasesUsedForSearch == 0)
            {
                throw new NoDatabaseSelectedException();
            }
        }

        private static void checkDatabaseHasEnoughSpectraForSimpleOrDemixSearch(DatabaseSetsForSearch aData)
        {
            if (aData.DatabaseSpectraMain == null || aData.DatabaseSpectraMain.Count == 0)
            {
                throw new DatabaseNoSpectraException();
            }
        }

        private static void logDatabaseSets(DatabaseSetsForSearch aDatabaseSpectra, SearchKind aSearchKind)
        {
            var numComponets = aSearchKind.GetNumComponents();

            // The ?. leaves the count text empty when a set is null, which is the case for the
            // sets a self search never assigns.
            var logString = "Set1 Count = " + aDatabaseSpectra.DatabaseSpectraMain?.Count;

            if (numComponets > 1)
            {
                logString += ", Set2 Count = " + aDatabaseSpectra.DatabaseSpectraSecond?.Count;
            }
            if (numComponets > 2)
            {
                logString += ", Set3 Count = " + aDatabaseSpectra.DatabaseSpectraThird?.Count;
            }

            Logger.Log($"Start Calculation - {logString}", LogLevel.Info);
        }

        /// <summary>
        /// The component count is tested first: Components_2 and Components_3 use the
        /// multi-component algorithm, Demix uses demix, and every other kind, Self included, uses
        /// the simple algorithm.
        /// </summary>
        public static ISearchAlgorithm GetSearchAlgorithm(SearchKind aSearchKind)
        {
            if (aSearchKind.GetNumComponents() > 1)
            {
                return new SearchAlgorithmMultiComponents();
            }
            if (aSearchKind == SearchKind.Demix)
            {
                return new SearchAlgorithmDemix();
            }

            return new SearchAlgorithmSimple();
        }

        /// <summary>
        /// Hilbert HQIs are divided by 100 and clamped, e.g. 87.5 → 0.875, 120 → 1, -5 → 0. Other
        /// kinds are min-max scaled over all lists together, e.g. min 0.2, max 0.8 and HQI 0.5 give
        /// 0.5. If every HQI is equal (including a single result), all become 0. Empty lists change
        /// nothing.
        /// </summary>
        private static void normalizeHQI(List<List<SearchResultVM>> aResultLists, HQIKind aHQIKind)
        {
            bool isHilbert = aHQIKind == HQIKind.Hilbert;

            double minHQI = 0;
            double maxHQI = 0;

            if (!isHilbert)
            {
                // Seeds min and max from the first result, not from the initial 0, so all-positive
                // or all-negative HQIs get correct bounds.
                bool first = true;

                foreach (var list in aResultLists)
                {
                    foreach (var result in list)
                    {
                        var hqi = result.BetterHQI;

                        if (first || hqi < minHQI)
                        {
                            minHQI = hqi;
                        }
                        if (first || hqi > maxHQI)
                        {
                            maxHQI = hqi;
                        }
                        first = false;
                    }
                }
            }

            foreach (var list in aResultLists)
            {
                foreach (var result in list)
                {
                    if (isHilbert)
                    {
                        result.HQINormalized = Math.Max(0, Math.Min(1.0, result.BetterHQI / 100.0));
                    }
                    else
                    {
                        double diff = maxHQI - minHQI;
                        if (Math.Abs(diff) < 1e-20)
                        {
                            result.HQINormalized = 0;
                        }
                        else
                        {
                            result.HQINormalized = (result.BetterHQI - minHQI) / diff;
                        }
                    }
                }
            }
        }

        private static string getInfoString(SearchKind searchKind, Stopwatch searchStopWatch, SearchAlgorithmResult aAlgorithmResult)
        {
            // The kind's description plus the elapsed seconds with four decimals, formatted
            // invariantly, e.g. "… - 1.2345s".
            string coloredMessage = ElvoTraDescriptionAttribute.GetDescriptionOrToString(searchKind) + " - " + searchStopWatch.Elapsed.TotalSeconds.ToStringInvariant("F4") + "s";

            // Overlap errors are summed over all counters and appended only when the total is
            // above zero.
            if (aAlgorithmResult.NumNotAllowedBecauseOfOverlap.Sum() > 0)
            {
                coloredMessage += " - Overlap Errors: " + aAlgorithmResult.NumNotAllowedBecauseOfOverlap.Sum();
            }

            return coloredMessage;
        }
    }

    //search information for simple search and demix and only the import step for multi-component search
    public class DatabaseSetsForSearch
    {
        //simple and of demix first set
        public readonly List<EquidistantRamanSpectrum> DatabaseSpectraMain;

        //only for multi-component search
        public List<EquidistantRamanSpectrum> DatabaseSpectraSecond;
        public List<EquidistantRamanSpectrum> DatabaseSpectraThird;

        //only used for recalculate of multi-component search
        public EquidistantRamanSpectrum? FirstSpectrumForMultiSearch;
        public EquidistantRamanSpectrum? SecondSpectrumForMultiSearch;

        /// <summary>
        /// Only the main set is set here. The other sets and the two multi-search spectra stay null
        /// until getDatabaseSpectra assigns them, which never happens for a self search.
        /// </summary>
        public DatabaseSetsForSearch(List<EquidistantRamanSpectrum> aDatabaseSpectraMain)
        {
            this.DatabaseSpectraMain = aDatabaseSpectraMain;
        }
    }

    public class NoDatabaseSelectedException : Exception { }

    public class DatabaseNotReadyException : Exception
    {
        public DatabaseNotReadyException(string aMessage) : base(aMessage) { }
    }
    public class DatabaseNoSpectraException : Exception { }


    public class MaskRangeNotValidException : Exception
    {
        public MaskRangeNotValidException(string aMessage) : base(aMessage) { }
    }

    /// <summary>
    /// Reads option values once at construction, and the mask through Clone(), so the search works
    /// from these values rather than from later reads of the options.
    /// </summary>
    public class SearchInformation
    {
        public bool ShowOriginalSearchSpectrum = false;

        public SearchInformation(List<EquidistantRamanSpectrum> aSearchSpectra, List<ArbitrarySpacedRamanSpectrumDB> aOriginalSpectra, DatabaseSearchOptionsVM aSearchOptions, SearchKind aSearchKind)
        {
            this.PreprocessingKind = aSearchOptions.Preprocessing.Value;
            this.BackgroundSubtractionShapeSize = aSearchOptions.BackgroundSubtractionShapeSize.Value;
            this.HQIAlgorithm = aSearchOptions.HQIAlgorithm.Value;
            this.MinimumOverlapWavenumbers = aSearchOptions.MinimumOverlap.Value;
            this.SearchMask = aSearchOptions.SearchMaskVM.Mask.Clone();
            this.NumberOfResults = aSearchOptions.NumberOfResults.Value;
            this.UseShiftCorrection = aSearchOptions.UseShiftCorrection.Value;

            this.SearchSpectrumListEqui = aSearchSpectra;
            this.OriginalSpectra = aOriginalSpectra;
            this.SearchOptions = aSearchOptions;

            this.SearchKind = aSearchKind;
        }

        public List<EquidistantRamanSpectrum> SearchSpectrumListEqui { get; }

        public List<ArbitrarySpacedRamanSpectrumDB> OriginalSpectra { get; }

        public DatabaseSearchOptionsVM SearchOptions { get; }

        //preprocessing
        public SearchPreprocessingKind PreprocessingKind { get; }

        /// <summary>
        /// Both flags compare the same PreprocessingKind, so at most one of them is true.
        /// </summary>
        public bool UseDerivative => PreprocessingKind == SearchPreprocessingKind.Derivation;
        public bool UseBackgroundSubtraction => PreprocessingKind == SearchPreprocessingKind.ShapeSubBG;
        public int BackgroundSubtractionShapeSize { get; }

        public float MinimumOverlapWavenumbers { get; }

        public int NumberOfResults { get; }

        public RangeMask SearchMask { get; }

        public HQIKind HQIAlgorithm { get; }

        public SearchKind SearchKind { get; }

        public bool UseShiftCorrection { get; }

        /// <summary>
        /// Set internally only when recalculating a multi-component result; getDatabaseSpectra uses
        /// it to fetch the fixed first and second spectra.
        /// </summary>
        public SearchResultVM? ResultForMultiSearchOrNull { get; internal set; }  //only used for recalculate of multi-component search
    }

    public static class SearchKindHelper
    {
        /// <summary>
        /// Only Components_2 and Components_3 give more than one; every other kind, including Demix
        /// and Self, gives 1.
        /// </summary>
        public static int GetNumComponents(this SearchKind aSearchKind)
        {
            if (aSearchKind == SearchKind.Components_2)
            {
                return 2;
            }
            else if (aSearchKind == SearchKind.Components_3)
            {
                return 3;
            }
            return 1;
        }

        public static bool IsDemixOrSelf(this SearchKind aSearchKind)
        {
            return aSearchKind == SearchKind.Demix || aSearchKind == SearchKind.Self;
        }
    }
}
