/*
 * Runs a multi-component search. It pairs database spectra into mixes, fits each mix as a weighted
 * sum against every search spectrum, and keeps the best-scoring mixes. CalculateResults first gets
 * the unordered combinations from CreateCombinations, taking one distinct spectrum per component
 * set. It then calls SearchAlgorithmParallelHelper once per search spectrum, which runs
 * CalculateSearchResult for each combination and merges the results into per-spectrum top-N lists
 * under a lock. Each kept parent result is then followed in its list by its component sub-results.
 * The comparison methods rebuild the fitted mix, or one component, from stored IDs and shift for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using ElvoTra.TrueMatch.Contracts;
using ElvoTra.Base;
using System.Windows;
using System.Threading.Tasks;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Implements ISearchAlgorithm; apart from the instance entry points, all work is done in
    /// static methods that share no state between calls.
    /// </summary>
    public class SearchAlgorithmMultiComponents : ISearchAlgorithm
    {
        // Apart, so the search itself needs no WPF type (Mono has none).
        private static void invokeOnUIThread(Action aAction) => System.Windows.Application.Current.Dispatcher.Invoke(aAction);

        /// <summary>
        /// The instance entry point only forwards to the static CalculateResults, so callers
        /// without an instance can run the same search.
        /// </summary>
        public SearchAlgorithmResult CalculateSearch(SearchAlgorithmParams aParams)
        {
            return CalculateResults(aParams);
        }

        /// <summary>
        /// Builds the combinations once, then scores all of them against each prepared search
        /// spectrum in turn, one parallel pass per spectrum, and returns the collected top lists.
        /// </summary>
        public static SearchAlgorithmResult CalculateResults(SearchAlgorithmParams aParams)
        {
            var dbSpectra = aParams.DatabaseSpectra;
            // One progress object is shared by the combination step and the scoring passes, so its
            // counters are reset between them.
            ProgressReportSteps stepsAlgorithm = new ProgressReportSteps(aParams.ProgressPercentage);
            stepsAlgorithm.CurrentStep = 0;
            CancellationToken ct = aParams.CancellationToken;

            List<EquidistantRamanSpectrum> aPreparedSearchSpectrums = aParams.SearchInfo.SearchSpectrumListEqui;

            stepsAlgorithm.Text = "Calculating Combinations ...";
            // The number of components comes from the search kind. CreateCombinations may itself
            // throw OperationCanceledException after showing a dialog, before anything is scored.
            var aMultiSearchCombinationList = CreateCombinations(SearchKindHelper.GetNumComponents(aParams.SearchInfo.SearchKind), dbSpectra, stepsAlgorithm, ct);
            // An empty list is still possible after valid sets, because combinations that repeat a
            // spectrum are dropped; for example, one fixed first spectrum plus a second set
            // holding only that same spectrum yields nothing.
            if (aMultiSearchCombinationList.Count == 0)
            {
                throw new DatabaseNotReadyException("Not enough database spectra found for multi component analysis.\nPlease select a second/third-component-search-set that\ncontains at least one spectrum which is different to the other spectra");
            }

            SearchAlgorithmResult sar = new SearchAlgorithmResult(aMultiSearchCombinationList.Count, aPreparedSearchSpectrums.Count);

            stepsAlgorithm.CurrentStep = 0;
            // The progress range counts every combination for every search spectrum, for example
            // 500 combinations × 2 search spectra = 1000 steps.
            stepsAlgorithm.MaxSteps = aMultiSearchCombinationList.Count * aPreparedSearchSpectrums.Count;
            for (int aSearchSpectrumIndex = 0; aSearchSpectrumIndex < aPreparedSearchSpectrums.Count; aSearchSpectrumIndex++)
            {
                // Cancellation is checked only between search spectra here; inside a pass the
                // parallel helper checks it per item.
                ct.ThrowIfCancellationRequested();
                if (aPreparedSearchSpectrums.Count > 1)
                {
                    stepsAlgorithm.Text = "Searching Combination " + (aSearchSpectrumIndex + 1).ToString() + " of " + (aPreparedSearchSpectrums.Count).ToString() + " ...";
                }
                // The lambda captures the loop variable aSearchSpectrumIndex, which is sound only
                // because this call blocks until every item of the pass has finished.
                SearchAlgorithmParallelHelper.CalculateSearchResultsParallel
                    (
                        aMultiSearchCombinationList.Count,
                        aParams.SearchInfo.NumberOfResults,
                        sar.ResultLists,
                        ct,
                        stepsAlgorithm,
                        (int i) => CalculateSearchResult(aParams.SearchInfo, aSearchSpectrumIndex, aMultiSearchCombinationList[i].Combination, sar)
                    );

                // link Search-Results with the Multi Component Results
                insertMultipleSubResultsToFlatResultList(sar.ResultLists[aSearchSpectrumIndex]);
            }

            return sar;
        }

        /// <summary>
        /// Returns each unordered set of distinct spectra formed by taking one spectrum from each
        /// component slot. It throws OperationCanceledException when a slot is missing or empty, or
        /// when the user declines a large run.
        /// </summary>
        public static List<SearchCombinationEntry> CreateCombinations(int aNumComponents, DatabaseSetsForSearch aDatabaseSpectra, ProgressReportSteps aStepsReport, CancellationToken ct)
        {
            HashSet<SearchCombinationEntry> aResult = new HashSet<SearchCombinationEntry>();

            List<List<EquidistantRamanSpectrum>> aDatabaseSpectraCollection = new List<List<EquidistantRamanSpectrum>>();
            List<EquidistantRamanSpectrum> aStandardDatabaseSpectra = null;
            List<EquidistantRamanSpectrum> aSecondDatabaseSpectra = null;
            List<EquidistantRamanSpectrum> aThirdDatabaseSpectra = null;

            // Slot one is either a single fixed spectrum or the whole main set; slot two is a
            // fixed spectrum, the second set, or left out when neither exists.
            if (aDatabaseSpectra.FirstSpectrumForMultiSearch != null)
            {
                aStandardDatabaseSpectra = new List<EquidistantRamanSpectrum> { aDatabaseSpectra.FirstSpectrumForMultiSearch };
                aDatabaseSpectraCollection.Add(aStandardDatabaseSpectra);
            }
            else
            {
                aDatabaseSpectraCollection.Add(aDatabaseSpectra.DatabaseSpectraMain);
            }

            if (aDatabaseSpectra.SecondSpectrumForMultiSearch != null)
            {
                aSecondDatabaseSpectra = new List<EquidistantRamanSpectrum> { aDatabaseSpectra.SecondSpectrumForMultiSearch };
                aDatabaseSpectraCollection.Add(aSecondDatabaseSpectra);
            }
            else if (aDatabaseSpectra.DatabaseSpectraSecond != null)
            {
                aSecondDatabaseSpectra = aDatabaseSpectra.DatabaseSpectraSecond;
                aDatabaseSpectraCollection.Add(aSecondDatabaseSpectra);
            }

            // A third slot is added only for searches with more than two components, and only if a
            // third set exists.
            if (aNumComponents > 2)
            {
                if (aDatabaseSpectra.DatabaseSpectraThird != null)
                {
                    aThirdDatabaseSpectra = aDatabaseSpectra.DatabaseSpectraThird;
                    aDatabaseSpectraCollection.Add(aThirdDatabaseSpectra);
                }
            }

            // A missing or empty set would produce no combinations at all. The user is informed, and
            // the run then ends the same way a user cancel does.
            if (aDatabaseSpectraCollection.Count < aNumComponents || aDatabaseSpectraCollection.Any(x => x.Count == 0))
            {
                // Dispatcher.Invoke runs the dialog on the UI thread and waits for it to close, so
                // the exception below is thrown only after the user has seen the message.
                invokeOnUIThread(new Action(() =>
                {
                    DialogHelper.ShowInformation("One of the database search-sets does not contain any spectra.", "ElvoTra Information");
                }));
                throw new OperationCanceledException();
            }

            // The estimate is the product of the slot sizes, halved. For example, 300 × 200 gives
            // 60000 and then 30000, with no prompt; 500 × 500 gives 250000 and then 125000, which
            // asks the user.
            long aNumCombinations = 1;
            foreach (var aDbSpectra in aDatabaseSpectraCollection)
            {
                aNumCombinations *= aDbSpectra.Count;
            }

            // divide by two, because there are always two permutations of one combination
            aNumCombinations /= 2;

            if (aNumCombinations > 100000)
            {
                // res is filled inside the UI-thread callback; a null value after the call is
                // treated like Cancel.
                ElvoTraDialogResult res = null;
                invokeOnUIThread(new Action(() =>
                {
                    res = DialogHelper.ShowOKCancel("Too many combinations (" + aNumCombinations + "). Use smaller Search Sets.\n\nReally start calculation ?", "ElvoTra Question",
                        ElvoTraDialogIcon.Question);
                }));
                if (res == null || res.IsNoOrCancel())
                {
                    throw new OperationCanceledException();
                }
            }
            if (aStepsReport != null)
            {
                // MaxSteps is the estimate, while progress below advances only for each unique
                // combination added, so the bar may not end exactly at its maximum.
                aStepsReport.MaxSteps = aNumCombinations;
            }

            // indices works as an odometer with one digit per slot; each digit indexes into its
            // slot's list, and all start at zero.
            int[] indices = new int[aNumComponents];
            for (int i = 0; i < aNumComponents; i++)
            {
                indices[i] = 0;
            }

            bool done = false;
            // Each pass builds the combination for the current indices, then advances the
            // odometer.
            while (!done)
            {
                ct.ThrowIfCancellationRequested();

                SearchCombinationEntry aComponentEntry = new SearchCombinationEntry();
                for (int j = 0; j < aNumComponents; j++)
                {
                    var aNewOneToAdd = aDatabaseSpectraCollection[j][indices[j]];
                    // A spectrum already taken by an earlier slot makes this tuple invalid, so the
                    // whole tuple is discarded rather than added with fewer components.
                    if (aComponentEntry.Combination.Contains(aNewOneToAdd))
                    {
                        aComponentEntry = null; // skip this one
                        break;
                    }
                    aComponentEntry.Combination.Add(aNewOneToAdd);
                }

                // Duplicates are detected by SearchCombinationEntry's order-independent Equals and
                // GetHashCode. For slots [A,B] and [A,B]: (A,A) is skipped, (A,B) is added, (B,A)
                // matches it and is skipped, and (B,B) is skipped, leaving one combination.
                if (aComponentEntry != null && !aResult.Contains(aComponentEntry))
                { // two options make a combination, dont add if already exists
                    aResult.Add(aComponentEntry);
                    aStepsReport?.AddToCurrentStep(1);
                }

                // update
                for (int j = aNumComponents - 1; j >= 0; j--)
                {
                    // The last digit is incremented first. On overflow it resets to zero and the
                    // carry moves left; when the first digit overflows, every tuple has been
                    // visited.
                    indices[j]++;
                    if (indices[j] < aDatabaseSpectraCollection[j].Count)
                    {
                        break;
                    }
                    if (j == 0)
                    {
                        done = true;
                        break;
                    }
                    indices[j] = 0;
                }

                for (int j = 0; j < aNumComponents; j++)
                {
                    if (indices[j] >= aDatabaseSpectraCollection[j].Count)
                    {
                        done = true;
                    }
                }

                if (done) break;
            }

            // The list order follows the HashSet's enumeration, not the order in which the tuples
            // were generated.
            List<SearchCombinationEntry> aResultList = aResult.ToList();
            return aResultList;
        }

        /// <summary>
        /// Scores one combination against one search spectrum. It returns null, which the parallel
        /// helper drops, when the overlap is too small or a component becomes all zero. Otherwise
        /// it returns a parent result with one sub-result per component.
        /// </summary>
        public static SearchResultVM CalculateSearchResult(SearchInformation aSearchInfo, int aSearchSpectrumIndex,
            List<EquidistantRamanSpectrum> aDatabaseCombination, SearchAlgorithmResult aResult)
        {
            EquidistantRamanSpectrum aSearchSpectrum = aSearchInfo.SearchSpectrumListEqui[aSearchSpectrumIndex];
            // The overlap step maps the search spectrum and each component onto a common axis, and
            // receives the result's NumNotAllowedBecauseOfOverlap counter.
            OverlapResult aOverlapResult = OverlapHelper.CalculateOverlapOrNullAndCheckMinimumOverlap(aSearchSpectrumIndex, aSearchSpectrum, 
                aDatabaseCombination, aSearchInfo.MinimumOverlapWavenumbers, aSearchInfo.SearchMask.GetExtentsOrNull(), aResult.NumNotAllowedBecauseOfOverlap);
            if (aOverlapResult == null)
            {
                return null;
            }
            // ReferenceData is the mapped search spectrum, and Data holds one mapped array per
            // component in combination order; later steps rely on that order for the weights.
            float[] aSearchSpectrumMapped = aOverlapResult.ReferenceData;

            List<float[]> aDatabaseCombinationMapped = aOverlapResult.Data;

            if (aSearchInfo.UseDerivative)
            {
                // The derivative is applied in place to the search spectrum and all components
                // alike, so the fit compares like with like.
                MathDerivationHelper.DerivatePlusMinus2AllInplace(aDatabaseCombinationMapped, aSearchSpectrumMapped);
            }

            // With any range count other than one, the mask drops unwanted points from every
            // array, so all arrays keep the same length and positions.
            if (aSearchInfo.SearchMask.Ranges.Count != 1)
            {
                var aMask = RangeMaskHelper.GenerateMaskArray(aOverlapResult.Transformation, aOverlapResult.NumValues, aSearchInfo.SearchMask);

                aSearchSpectrumMapped = RangeMaskHelper.ShrinkArrayUsingMask(aSearchSpectrumMapped, aMask);
                for (int i = 0; i < aDatabaseCombinationMapped.Count; i++)
                {
                    aDatabaseCombinationMapped[i] = RangeMaskHelper.ShrinkArrayUsingMask(aDatabaseCombinationMapped[i], aMask);
                }
            }

            // A component whose every value is below 1e-30 in magnitude after derivative or
            // masking gets no result instead of being fitted.
            if (aDatabaseCombinationMapped.Any(x => x.All(y => Math.Abs(y) < 1.0E-30)))
            {
                return null;
            }


            double[] aBestPercentages = null;
            Shift.Result aShiftResult = null;
            double aHQIBestResult = 0;
            if (aSearchInfo.UseShiftCorrection)
            {
                // Shift calls fitAndCalculateHQI once per trial shift. The percentages belonging to
                // the best shift come back through Tag, because aBestPercentages only holds the
                // values of the last trial.
                aShiftResult = Shift.CalculateBestShift(fitAndCalculateHQI, aSearchSpectrumMapped, aOverlapResult.Transformation);
                aBestPercentages = (double[])(aShiftResult.Tag ?? throw new Exception("aShiftResult.Tag is null!"));
                aHQIBestResult = aShiftResult.BestHQI;
            }
            else
            {
                // Without a shift correction, fitAndCalculateHQI sets aBestPercentages itself during
                // this single call.
                aHQIBestResult = fitAndCalculateHQI(aSearchSpectrumMapped);
            }

            // The caption is built from the best percentages, which at this point belong to the
            // chosen shift or to the single fit.
            SearchResultVM aMultiResult = new SearchResultVM(getCaptionForMix(aDatabaseCombination, aBestPercentages))
            {
                IsParent = true,
                SearchSpectrumIndex = aSearchSpectrumIndex,
                HQI = aHQIBestResult,
                OverlapWavenumbers = aOverlapResult.OverlapWavenumbers,
                ShiftResultOrNull = aShiftResult
            };

            // Sub-results take their percentages by index, so aBestPercentages must be in the same
            // order as aDatabaseCombination.
            createSubResults(aDatabaseCombination, aBestPercentages, aMultiResult);
            return aMultiResult;

            // Fits the components to the given search array with BasisAnalysis and returns the HQI
            // of the chosen comparison pair. As a side effect it overwrites the captured
            // aBestPercentages and, when aHQIInfo is given, stores them in its Tag.
            double fitAndCalculateHQI(float[] aSearchSpectrumMappedWithOrWithoutShift, Shift.HQIInfo aHQIInfo = null)
            {
                BasisAnalysis.Result aBasisResult = BasisAnalysis.Calculate(aSearchSpectrumMappedWithOrWithoutShift, aDatabaseCombinationMapped);

                float[] aCalcArrayPureSpectrumStepOne = null;
                float[] aCalcArrayOtherSpectrumStepOne = null;
                // In subtract mode, the scaled second component is removed from the search
                // spectrum, and the rest is compared with the scaled first component, plus the
                // third if present. For two components this compares search − w1·c1/n1 with
                // w0·c0/n0. Index 1 requires at least two components.
                if (aSearchInfo.SearchOptions.MultiComponentSubtractMode.Value)
                {
                    aCalcArrayPureSpectrumStepOne = new float[aSearchSpectrumMappedWithOrWithoutShift.Length];
                    aCalcArrayOtherSpectrumStepOne = new float[aSearchSpectrumMappedWithOrWithoutShift.Length];
                    for (int i = 0; i < aSearchSpectrumMappedWithOrWithoutShift.Length; i++)
                    {
                        var aScaledValueOfOther = aDatabaseCombinationMapped[1][i] * aBasisResult.Weights[1] / aBasisResult.NormArray[1];
                        aCalcArrayPureSpectrumStepOne[i] = aSearchSpectrumMappedWithOrWithoutShift[i] - aScaledValueOfOther;
                        aCalcArrayOtherSpectrumStepOne[i] = aDatabaseCombinationMapped[0][i] * aBasisResult.Weights[0] / aBasisResult.NormArray[0];
                    }

                    if (aDatabaseCombinationMapped.Count == 3)
                    {
                        for (int i = 0; i < aSearchSpectrumMappedWithOrWithoutShift.Length; i++)
                        {
                            aCalcArrayOtherSpectrumStepOne[i] += aDatabaseCombinationMapped[2][i] * aBasisResult.Weights[2] / aBasisResult.NormArray[2];
                        }
                    }
                }
                else
                {
                    aCalcArrayPureSpectrumStepOne = aSearchSpectrumMappedWithOrWithoutShift;
                    // Otherwise the search array is compared directly with the fitted sum that
                    // BasisAnalysis returns.
                    aCalcArrayOtherSpectrumStepOne = aBasisResult.FittedArray;
                }

                aBestPercentages = aBasisResult.Percentages;
                if (aHQIInfo != null)
                {
                    aHQIInfo.Tag = aBestPercentages;
                }

                return HQICalculation.CalculateHQI(aCalcArrayPureSpectrumStepOne, aCalcArrayOtherSpectrumStepOne, aSearchInfo.HQIAlgorithm);
            }


        }

        /// <summary>
        /// Lists components by descending percentage. For percentages [30, 70] with combination [X,
        /// Y], the caption is "70.00% Y | 30.00% X". The index tuples keep each percentage linked
        /// to its spectrum after sorting.
        /// </summary>
        private static string getCaptionForMix(List<EquidistantRamanSpectrum> aCombination, double[] aPercentages)
        {
            int aOriginalIndexCounter = 0;
            // aOriginalIndexCounter is incremented inside Select, so each tuple records its
            // position before OrderByDescending reorders them.
            List<(double Percentage, int OriginalIndex)> aSortedByPercentages = aPercentages.Select(x => (Percentage: x, OriginalIndex: aOriginalIndexCounter++)).OrderByDescending(y => y.Percentage).ToList();
            string aCaption = "";
            for (int num = 0; num < aCombination.Count; num++)
            {
                if (aCaption != "")
                {
                    aCaption += " | ";
                }
                aCaption += aSortedByPercentages[num].Percentage.ToStringInvariant("F2") + "% " + aCombination[aSortedByPercentages[num].OriginalIndex].Caption;
            }

            return aCaption;
        }

        /// <summary>
        /// Creates one child per component, linked to the parent and carrying its search-spectrum
        /// index and its percentage taken at the same index.
        /// </summary>
        private static void createSubResults(List<EquidistantRamanSpectrum> aCombination, double[] Percentages, SearchResultVM aMultiResult)
        {
            for (int i = 0; i < aCombination.Count; i++)
            {
                var aNewResult = new SearchResultVM(aCombination[i]);
                aNewResult.ParentItem = aMultiResult;
                aNewResult.SearchSpectrumIndex = aMultiResult.SearchSpectrumIndex;
                aNewResult.IsSubItem = true;
                aNewResult.MultiComponentPercentage = Percentages[i];
                aMultiResult.SubItems.Add(aNewResult);
            }
        }

        /// <summary>
        /// Flattens parents and children into one list. For [P1 with 3 children, P2], the result is
        /// [P1, c1, c2, c3, P2]: the children are inserted after P1, and i jumps from 0 to 3, then
        /// the loop moves it to 4, which is P2.
        /// </summary>
        private static void insertMultipleSubResultsToFlatResultList(List<SearchResultVM> aResultList)
        {
            for (int i = 0; i < aResultList.Count; i++)
            {
               var aSearchResult = aResultList[i];
                // if the resultobject already contains subitems
                if (aSearchResult.SubItems.Count > 0)
                {
                    // The first child is also flagged IsFirstSubItem; the last child gets
                    // IsLastSubItem, and every child before it gets IsMiddleSubItem.
                    for (int j = 0; j < aSearchResult.SubItems.Count; j++)
                    {
                        if (j == 0)
                        {
                            aSearchResult.SubItems[j].IsFirstSubItem = true;
                        }
                        
                        if(j == aSearchResult.SubItems.Count -1)
                        {
                            aSearchResult.SubItems[j].IsLastSubItem = true;
                        }
                        else
                        {
                            aSearchResult.SubItems[j].IsMiddleSubItem = true;
                        }
                    }
                    // inserto subitems subsequently into resultlist
                    aResultList.InsertRange(i + 1, aSearchResult.SubItems);
                    // Skipping the inserted children keeps the loop from visiting them as if they
                    // were top-level entries.
                    i += aSearchResult.SubItems.Count;
                }
            }
        }

        /// <summary>
        /// A parent row is shown as the fitted mix, and a child row as its single database
        /// spectrum, each paired with the search spectrum.
        /// </summary>
        public ComparisonResult GetComparisonSpectraOrNull(IDatabaseSpectraProvider aDatabaseSpectrumProvider, SearchInformation aSearchInfo, SearchResultVM aSearchResult)
        {
            if (aSearchResult.IsParent)
            {
                return getComparisonSpectraMixResultOrNull(aDatabaseSpectrumProvider, aSearchInfo, aSearchResult);
            }
            else
            {
                return getComparisonSpectraSubResultOrNull(aDatabaseSpectrumProvider, aSearchInfo, aSearchResult);
            }
        }

        /// <summary>
        /// Rebuilds the fitted mix for display. It reloads each child's spectrum by ID and repeats
        /// the overlap, derivative, shift and mask steps to refit the weights. It then evaluates
        /// those weights over the full overlap without mask extents, and returns null if any
        /// spectrum or the overlap is missing.
        /// </summary>
        private static ComparisonResult getComparisonSpectraMixResultOrNull(IDatabaseSpectraProvider aDatabaseSpectraProvider, SearchInformation aSearchInfo, SearchResultVM aResult)
        {
            // The search spectrum is cloned so the overlap and shift steps below work on a copy
            // instead of the stored list entry.
            var aSearchSpectrumClone = EquidistantHelper.Clone(aSearchInfo.SearchSpectrumListEqui[aResult.SearchSpectrumIndex]);

            SearchCombinationEntry aCombination = new SearchCombinationEntry();
            foreach (var aSubResult in aResult.SubItems)
            {
                var aCloneOfDatabaseResult = aDatabaseSpectraProvider.GetPreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(aSearchInfo, aSubResult.DatabaseResultID);
                if (aCloneOfDatabaseResult == null)
                {
                    return null;
                }
                aCombination.Combination.Add(aCloneOfDatabaseResult);
            }

            List<EquidistantRamanSpectrum> aDatabaseCombination = aCombination.Combination;

            OverlapResult aOverlapResultForCalc = Overlap.CalculateOverlapOrNull(aSearchSpectrumClone, aDatabaseCombination,
                aSearchInfo.SearchMask.GetExtentsOrNull());
            if (aOverlapResultForCalc == null)
            {
                return null;
            }

            float[] aSearchSpectrumMapped = aOverlapResultForCalc.ReferenceData;

            List<float[]> aDatabaseCombinationMapped = aOverlapResultForCalc.Data;

            if (aSearchInfo.UseDerivative)
            {
                MathDerivationHelper.DerivatePlusMinus2AllInplace(aDatabaseCombinationMapped, aSearchSpectrumMapped);
            }

            if (aResult.ShiftResultOrNull != null)
            {
                // The stored best shift from the search is reapplied to the search array, so the
                // refit reproduces weights comparable to the scored result.
                aSearchSpectrumMapped = Shift.CalculateShiftedArray(aSearchSpectrumMapped, aResult.ShiftResultOrNull.BestShiftWavenumbers, aOverlapResultForCalc.Transformation); ;
            }


            if (aSearchInfo.SearchMask.Ranges.Count != 1)
            {
                var aMask = RangeMaskHelper.GenerateMaskArray(aOverlapResultForCalc.Transformation, aOverlapResultForCalc.NumValues, aSearchInfo.SearchMask);

                aSearchSpectrumMapped = RangeMaskHelper.ShrinkArrayUsingMask(aSearchSpectrumMapped, aMask);
                for (int i = 0; i < aDatabaseCombinationMapped.Count; i++)
                {
                    aDatabaseCombinationMapped[i] = RangeMaskHelper.ShrinkArrayUsingMask(aDatabaseCombinationMapped[i], aMask);
                }
            }

            // Only the weights of this fit are used later; they are applied to the full-range
            // component arrays to build the displayed mix.
            var aBasisResult = BasisAnalysis.Calculate(aSearchSpectrumMapped, aDatabaseCombinationMapped);

            // This overlap is computed without mask extents, so the displayed mix covers the whole
            // shared range rather than only the searched window.
            OverlapResult aOverlapResultFull = Overlap.CalculateOverlapOrNull(aSearchSpectrumClone, aDatabaseCombination);

            if (aOverlapResultFull == null)
            {
                throw new Exception("aOverlapResultFull is null!");
            }

            float[] aSearchSpectrumMappedFull = BasisAnalysis.CalculateArrayFromBasisResult(aBasisResult, aOverlapResultFull.Data);
            var aOverlapResultForComparison = aOverlapResultFull;
            if (aResult.ShiftResultOrNull != null)
            {
                // The mix is shifted by the negative of the best shift, using the transformation
                // of the masked overlap, to undo the shift applied to the search side during
                // fitting.
                aSearchSpectrumMappedFull = Shift.CalculateShiftedArray(aSearchSpectrumMappedFull, -aResult.ShiftResultOrNull.BestShiftWavenumbers, aOverlapResultForCalc.Transformation);
            }


            var aCaptionDb = getCaptionForMix(aDatabaseCombination, aBasisResult.Percentages);
            // The synthesized mix gets a new identifier and the percentage caption, and is built
            // from the full-range array and axis.
            var aCompareSearchSpectrum = new EquidistantRamanSpectrum(DatabaseIdentifier.CreateNew(),
                aCaptionDb,
                0,
                aSearchSpectrumMappedFull, aOverlapResultForComparison.Transformation);


            // The search spectrum is prepared again from the original spectrum, and derived when
            // the search used derivatives, so the comparison shows it as it was prepared for
            // searching.
            var aSearchDatabaseReloadedPrepared = PreprocessingCache.CalculateWithoutConsiderOptimize(aSearchInfo.SearchOptions,
            aSearchInfo.OriginalSpectra[aResult.SearchSpectrumIndex]);

            if (aSearchInfo.UseDerivative)
            {
                float[] aYDataSecondDev = MathDerivationHelper.DerivatePlusMinus2(aSearchDatabaseReloadedPrepared.YData);
                aSearchDatabaseReloadedPrepared = EquidistantHelper.Clone(aSearchDatabaseReloadedPrepared, aYDataSecondDev);
            }

            ComparisonResult aResultCompare = new ComparisonResult(aCompareSearchSpectrum, aSearchDatabaseReloadedPrepared);
            return aResultCompare;
        }

        /// <summary>
        /// For one component, the reloaded database spectrum is cloned and fitted onto the freshly
        /// prepared search spectrum; it returns null when the database spectrum cannot be loaded.
        /// </summary>
        private static ComparisonResult getComparisonSpectraSubResultOrNull(IDatabaseSpectraProvider aDatabaseSpectraProvider, SearchInformation aSearchInfo, SearchResultVM aResult)
        {
            var aSearchDatabaseReloadedPrepared = PreprocessingCache.CalculateWithoutConsiderOptimize(aSearchInfo.SearchOptions,
                aSearchInfo.OriginalSpectra[aResult.SearchSpectrumIndex]);

            var aCloneOfDatabaseResult = aDatabaseSpectraProvider.GetPreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(aSearchInfo, aResult.DatabaseResultID)?.Clone();

            if (aCloneOfDatabaseResult == null)
            {
                return null;
            }

            var aCloneOfDatabaseResultEquidistant = FitHelper.FitFirstSpectrumToSecond(aCloneOfDatabaseResult, aSearchDatabaseReloadedPrepared);

            ComparisonResult aResultCompare = new ComparisonResult(aCloneOfDatabaseResultEquidistant, aSearchDatabaseReloadedPrepared);
            return aResultCompare;
        }
    }



    /// <summary>
    /// Identifies a combination as an unordered set, so that permutations such as {A, B} and {B, A}
    /// collapse into one HashSet entry.
    /// </summary>
    public class SearchCombinationEntry
    {
        public List<EquidistantRamanSpectrum> Combination = new List<EquidistantRamanSpectrum>();

        public override bool Equals(object obj)
        {
            // Returns true when every spectrum here is also found in the other entry's list. For
            // lists of equal length without repeats, this means the same set in any order.
            SearchCombinationEntry aOther = (SearchCombinationEntry)obj;
            if (Combination.All(aOther.Combination.Contains))
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // The sum of the SpectrumID hashes does not depend on order, so permutations always
            // land in the same bucket; unchecked int addition wraps silently on overflow.
            int aSum = 0;
            foreach (var aItem in Combination)
            {
                aSum += aItem.Identifier.SpectrumID.GetHashCode();
            }
            return aSum;
        }
    }

    /// <summary>
    /// Runs a result callback over a range of indices and merges the non-null results into
    /// per-search-spectrum top-N lists.
    /// </summary>
    public static class SearchAlgorithmParallelHelper
    {
        public delegate SearchResultVM CalculateSearchResultMethod(int aParallelForIndex);

        public static void CalculateSearchResultsParallel(int aItemCount, int aDesiredNumberOfResults,
            List<List<SearchResultVM>> aResultLists,
            CancellationToken ct, ProgressReportSteps aStepsReport,
            CalculateSearchResultMethod aCalculateSearchResultMethod)
        {
            // One lock object per call guards aResultLists for all workers of this run.
            object aSearchThreadLockObject = new object();
            try
            {
                // Each worker thread keeps its own list, which is flushed into the shared lists
                // every 100 results. The localFinally step flushes whatever is left, so no result
                // is lost when a thread finishes or stops early.
                Parallel.For(
                    0, aItemCount,
                    new ParallelOptions { MaxDegreeOfParallelism = ProcessHelper.DefaultMaxDegreeOfParallelism, },
                    () => new List<SearchResultVM>(),
                    (aParallelForIndex, aState, aLocalResults) =>
                    {
                        // check for cancellation
                        if (ct.IsCancellationRequested)
                        {
                            // Stop ends the loop without an exception, so a cancelled pass returns
                            // normally with the results flushed so far.
                            aState.Stop();
                            return aLocalResults;
                        }

                        var aSearchResult = aCalculateSearchResultMethod(aParallelForIndex);
                        if (aSearchResult == null)
                        {
                            return aLocalResults;
                        }
                        aLocalResults.Add(aSearchResult);

                        // Called after every added result; it does nothing until the buffer
                        // reaches the threshold.
                        SortAndAddLocalResultsToFinalResults(aSearchThreadLockObject, aDesiredNumberOfResults, aStepsReport, aResultLists, aLocalResults);

                        return aLocalResults;
                    },
                    (aLocalResultsRemaining) =>
                    {
                        SortAndAddLocalResultsToFinalResults(aSearchThreadLockObject, aDesiredNumberOfResults, aStepsReport, aResultLists, aLocalResultsRemaining, true);
                    });

            }
            catch (AggregateException ae)
            {
                // When the callbacks threw only cancellations, those are reported as one
                // OperationCanceledException; any other failure is rethrown as the original
                // AggregateException.
                if (ae.Flatten().InnerExceptions.All(e => e is OperationCanceledException))
                {
                    throw new OperationCanceledException();
                }
                else
                {
                    throw;
                }
            }
        }


        //Can be useful for debugging
        public static void CalculateSearchResultsSingleThread(int aItemCount, int aDesiredNumberOfResults,
            List<List<SearchResultVM>> aResultLists,
            CancellationToken ct, ProgressReportSteps aStepsReport,
            CalculateSearchResultMethod aCalculateSearchResultMethod)
        {
            object aSearchThreadLockObject = new object();

            // Buffers every result in one list and flushes it once at the end. After cancellation
            // the loop only breaks, so partial results are still merged.
            var aLocalResults = new List<SearchResultVM>();
            try
            {
                for (int aParallelForIndex = 0; aParallelForIndex < aItemCount; aParallelForIndex++)
                {
                    if (ct.IsCancellationRequested)
                    {
                        break;
                    }
                    var aSearchResult = aCalculateSearchResultMethod(aParallelForIndex);
                    if (aSearchResult != null)
                    {
                        aLocalResults.Add(aSearchResult);
                    }
                }

                SortAndAddLocalResultsToFinalResults(aSearchThreadLockObject, aDesiredNumberOfResults, aStepsReport, aResultLists, aLocalResults, true);

            }
            catch (AggregateException ae)
            {
                if (ae.Flatten().InnerExceptions.All(e => e is OperationCanceledException))
                {
                    throw new OperationCanceledException();
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Flushes a buffer when it holds exactly 100 results or when forced. Each result is
        /// appended to the list for its own SearchSpectrumIndex; each list that was touched is then
        /// sorted by HQI and cut to aMaxNumResults. For example, 10 kept plus 100 flushed gives
        /// 110, which are sorted and trimmed back to 10.
        /// </summary>
        public static void SortAndAddLocalResultsToFinalResults(object aLockObject, int aMaxNumResults, ProgressReportSteps aStepsReport, List<List<SearchResultVM>> aFinalResults,
            List<SearchResultVM> localResults, bool forceAdd = false)
        {
            const int aFlushThreshold = 100;
            // Equality is enough because callers add one result at a time and the buffer is
            // cleared on every flush.
            if (localResults.Count == aFlushThreshold || forceAdd)
            {
                // Progress advances only for non-null results, because null results never reach
                // the buffer.
                aStepsReport?.AddToCurrentStep(localResults.Count);

                // we use one lock object, because it is only executed occasionally
                lock (aLockObject)
                {
                    HashSet<int> aIndexesToReevaluate = new HashSet<int>();
                    foreach (SearchResultVM aSearchResult in localResults)
                    {
                        aIndexesToReevaluate.Add(aSearchResult.SearchSpectrumIndex);
                        aFinalResults[aSearchResult.SearchSpectrumIndex].Add(aSearchResult);
                    }

                    foreach (int aIndex in aIndexesToReevaluate)
                    {
                        aFinalResults[aIndex].Sort(SearchResultVM.SortByBetterHQIMethod);
                        // A new list object replaces the old one, so any reference to an inner
                        // list taken before this call no longer sees later updates.
                        aFinalResults[aIndex] = aFinalResults[aIndex].Take(aMaxNumResults).ToList();
                    }
                }

                // Clearing lets the same thread reuse its buffer for the next batch without adding
                // results twice.
                localResults.Clear();
            }
        }
    }
}
