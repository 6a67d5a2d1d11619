/*
 * Runs a demixing search that fits each database spectrum as a weighted combination of all search
 * spectra and scores the fit with an HQI. CalculateSearch asks for confirmation above 100 search
 * spectra, then hands each database spectrum index to a parallel helper. The helper calls
 * calculateSearchResult, which builds the overlap, applies the derivative and mask, normalizes,
 * and runs a basis analysis with or without shift correction. GetComparisonSpectraOrNull later
 * repeats that preparation for one stored result and builds the pair of spectra to display. It
 * reuses the stored weights' index and shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public class SearchAlgorithmDemix : ISearchAlgorithm
    {
        public SearchAlgorithmResult CalculateSearch(SearchAlgorithmParams aParams)
        {
            // Only the main database set is searched.
            List<EquidistantRamanSpectrum> usedDatabaseSpectra = aParams.DatabaseSpectra.DatabaseSpectraMain;

            throwIfTooManyUserSpectraAndUserCancelled(aParams.SearchInfo.SearchSpectrumListEqui);

            CancellationToken ct = aParams.CancellationToken;

            ProgressReportSteps progress = new ProgressReportSteps(usedDatabaseSpectra.Count, aParams.ProgressPercentage);
            // Sized with one result list and one overlap counter for each search spectrum.
            var result = new SearchAlgorithmResult(usedDatabaseSpectra.Count, aParams.SearchInfo.SearchSpectrumListEqui.Count);

            // Each index i picks one database spectrum; NumberOfResults, the result lists,
            // cancellation and progress are passed to the helper along with the per-index
            // delegate.
            SearchAlgorithmParallelHelper.CalculateSearchResultsParallel(usedDatabaseSpectra.Count, aParams.SearchInfo.NumberOfResults, result.ResultLists, ct, progress, (i) => { return calculateSearchResult(aParams.SearchInfo, usedDatabaseSpectra[i], i, result, ct); });
            return result;
        }

        private static void throwIfTooManyUserSpectraAndUserCancelled(List<EquidistantRamanSpectrum> aSearchSpectra)
        {
            if (aSearchSpectra.Count > 100)
            {
                ElvoTraDialogResult res = askOnUIThread();

                // A null dialog result counts as cancel, so the search stops unless the user
                // confirms.
                if (res?.IsNoOrCancel() ?? true)
                {
                    throw new OperationCanceledException();
                }
            }
        }

        /// <summary>
        /// The dialog must run on the UI thread because the search runs on a worker. Apart, so the
        /// search itself needs no WPF type (Mono has none).
        /// </summary>
        private static ElvoTraDialogResult askOnUIThread()
        {
            ElvoTraDialogResult res = null;
            // Invoke blocks until the dialog closes, so res is set before it is returned.
            Application.Current.Dispatcher.Invoke(() => { res = DialogHelper.ShowOKCancel("Too many spectra for demix search.\n\nReally start calculation ?", "ElvoTra Question", ElvoTraDialogIcon.Question); });
            return res;
        }

        private static SearchResultVM calculateSearchResult(SearchInformation aSearchInfo, EquidistantRamanSpectrum aDatabaseSpectrum, int aParallelForIndex, SearchAlgorithmResult aSearchAlgorithmResult, CancellationToken ct)
        {
            float[] aBestWeights = null;

            // A null overlap means no result for this database spectrum; the overlap counters in
            // the result object are passed in as well.
            var resOverlap = OverlapHelper.CalculateOverlapOrNullAndCheckMinimumOverlap(-1, aDatabaseSpectrum, aSearchInfo.SearchSpectrumListEqui, aSearchInfo.MinimumOverlapWavenumbers, aSearchInfo.SearchMask.GetExtentsOrNull(), aSearchAlgorithmResult.NumNotAllowedBecauseOfOverlap);
            if (resOverlap is null)
            {
                return null;
            }

            float[] aDatabaseSpectrumMapped = resOverlap.ReferenceData;
            var aSearchSpectraMapped = resOverlap.Data;

            if (aSearchInfo.UseDerivative)
            {
                // Both the search spectra and the database array are differentiated in place, so
                // every array stays on the same grid.
                aSearchSpectraMapped.DerivatePlusMinus2AllInplace(aDatabaseSpectrumMapped);
            }

            // With exactly one range, the mask extents were already passed to the overlap call.
            // Other counts shrink every array with the same mask, which keeps indexes aligned.
            if (aSearchInfo.SearchMask.Ranges.Count != 1)
            {
                bool[] mask = RangeMaskHelper.GenerateMaskArray(resOverlap.Transformation, resOverlap.NumValues, aSearchInfo.SearchMask);
                aDatabaseSpectrumMapped = RangeMaskHelper.ShrinkArrayUsingMask(aDatabaseSpectrumMapped, mask);

                for (int i = 0; i < aSearchSpectraMapped.Count; i++)
                {
                    aSearchSpectraMapped[i] = RangeMaskHelper.ShrinkArrayUsingMask(aSearchSpectraMapped[i], mask);
                }
            }

            // Normalized after masking, so the area of 1 covers only the points that are compared.
            Normalization.NormalizeArea1Inplace(aDatabaseSpectrumMapped);

            double bestHQI = 0;
            Shift.Result shiftResult = null;
            if (aSearchInfo.UseShiftCorrection)
            {
                // CalculateBestShift calls aai for candidate shifts. aai puts that shift's weights
                // in the HQIInfo Tag, so the Tag of the result carries the weights of the best
                // shift.
                shiftResult = Shift.CalculateBestShift(aai, aDatabaseSpectrumMapped, resOverlap.Transformation);
                bestHQI = shiftResult.BestHQI;
                aBestWeights = (float[])(shiftResult.Tag ?? throw new Exception("aShiftResult.Tag is null!"));
                // The shift is stored negated; GetComparisonSpectraOrNull negates it again before
                // applying it.
                shiftResult = shiftResult with { BestShiftWavenumbers = -shiftResult.BestShiftWavenumbers };
            }
            else
            {
                bestHQI = aai(aDatabaseSpectrumMapped);
            }


            #region Create search result OR 

            // aai has set aBestWeights on both branches. Example: weights {0.2, 0.7, 0.1} give
            // IndexMax 1, the search spectrum with the largest weight.
            var maxWeightTuple = aBestWeights.GetMinMax();

            return new SearchResultVM(aDatabaseSpectrum)
            {
                OverlapWavenumbers = resOverlap.OverlapWavenumbers,
                SearchSpectrumIndex = maxWeightTuple.IndexMax,
                DemixingWeights = aBestWeights,
                HQI = bestHQI,
                ShiftResultOrNull = shiftResult,
            };

            #endregion Create search result OR 

            // Fits the given database array as a weighted sum of the search spectra, then scores
            // the fitted array against that database array with the chosen HQI algorithm. It also
            // sets aBestWeights to the last weights computed.
            double aai(float[] aDatabaseSpectrumMappedWithOrWithoutShift, Shift.HQIInfo? aHQIInfo = null)
            {
                var basisResult = BasisAnalysis.Calculate(aDatabaseSpectrumMappedWithOrWithoutShift, aSearchSpectraMapped, ct);
                aBestWeights = basisResult.Weights;
                if (aHQIInfo is not null)
                {
                    aHQIInfo.Tag = basisResult.Weights;
                }

                return HQICalculation.CalculateHQI(basisResult.FittedArray, aDatabaseSpectrumMappedWithOrWithoutShift, aSearchInfo.HQIAlgorithm);
            }
        }

        /// <summary>
        /// Rebuilds the demixing fit for one stored result and returns the database spectrum with
        /// either the demixed combination or the top-weighted search spectrum, or null if the
        /// database spectrum or overlap cannot be found.
        /// </summary>
        public ComparisonResult GetComparisonSpectraOrNull(IDatabaseSpectraProvider aDatabaseSpectraProvider, SearchInformation aSearchInfo, SearchResultVM aResult)
        {
            var aDatabaseSpectrumEqui = aDatabaseSpectraProvider.GetPreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(aSearchInfo, aResult.DatabaseResultID)?.Clone();
            if (aDatabaseSpectrumEqui is null)
            {
                return null;
            }

            #region Calculate overlap OR and Spectra/Basis

            // Starts again from the original spectra so the full range is available for the
            // displayed result.
            List<EquidistantRamanSpectrum> aSearchSpectraEquiForDemixing = aSearchInfo.OriginalSpectra.Select(x => PreprocessingCache.CalculateWithoutConsiderOptimize(aSearchInfo.SearchOptions, x)).ToList();

            var resOverlap = Overlap.CalculateOverlapOrNull(aDatabaseSpectrumEqui, aSearchSpectraEquiForDemixing, aSearchInfo.SearchMask.GetExtentsOrNull());
            if (resOverlap is null)
            {
                return null;
            }

            float[] aCommonDatabaseSpectrumMapped = resOverlap.ReferenceData;
            var aSearchSpectraMapped = resOverlap.Data;
            if (aSearchInfo.UseDerivative)
            {
                aSearchSpectraMapped.DerivatePlusMinus2AllInplace(aCommonDatabaseSpectrumMapped);
            }

            if (aResult.ShiftResultOrNull is not null)
            {
                // Negating the stored value gives back the shift that CalculateBestShift found
                // during the search.
                aCommonDatabaseSpectrumMapped = Shift.CalculateShiftedArray(aCommonDatabaseSpectrumMapped, -aResult.ShiftResultOrNull.BestShiftWavenumbers, resOverlap.Transformation);
            }

            if (aSearchInfo.SearchMask.Ranges.Count != 1)
            {
                bool[] mask = RangeMaskHelper.GenerateMaskArray(resOverlap.Transformation, resOverlap.NumValues, aSearchInfo.SearchMask);
                aCommonDatabaseSpectrumMapped = RangeMaskHelper.ShrinkArrayUsingMask(aCommonDatabaseSpectrumMapped, mask);

                for (int i = 0; i < aSearchSpectraMapped.Count; i++)
                {
                    aSearchSpectraMapped[i] = RangeMaskHelper.ShrinkArrayUsingMask(aSearchSpectraMapped[i], mask);
                }
            }

            // The weights are fitted again here on the masked overlap, without a cancellation
            // token.
            var basisResult = BasisAnalysis.Calculate(aCommonDatabaseSpectrumMapped, aSearchSpectraMapped);
            #endregion Calculate overlap OR and Spectra/Basis

            #region Calculate demixed spectrum and result comparison
            // recalculate spectra for comparison comparison

            var resOverlapFull = Overlap.CalculateOverlapOrnull(aSearchSpectraEquiForDemixing);
            if (resOverlapFull is null)
            {
                throw new Exception("aOverlapResultFull is null!");
            }

            // The reference array is put in front of the other arrays so the list has the same
            // order as the spectra passed to the overlap call.
            var resOverlapFullData = new List<float[]>(resOverlapFull.Data);
            resOverlapFullData.Insert(0, resOverlapFull.ReferenceData);

            if (aSearchInfo.UseDerivative)
            {
                resOverlapFull.Data.DerivatePlusMinus2AllInplace(resOverlapFull.ReferenceData);
                // The database spectrum is differentiated too, so it matches the differentiated
                // search data.
                aDatabaseSpectrumEqui = EquidistantHelper.Clone(aDatabaseSpectrumEqui, ((DatabaseSpectrum)aDatabaseSpectrumEqui).YData.DerivatePlusMinus2());
            }

            // Applies the fitted weights to the full-range arrays; no shift is applied to this
            // result.
            float[] aSearchSpectrumMappedWithoutShift = BasisAnalysis.CalculateArrayFromBasisResult(basisResult, resOverlapFullData);
            // This is the search spectrum at the result's SearchSpectrumIndex, the one with the
            // largest weight.
            var aDatabaseSpectrum = aSearchSpectraEquiForDemixing[aResult.SearchSpectrumIndex];
            // Gets a new identifier and the top spectrum's caption with " (Demix)" added, on the
            // full overlap grid.
            var comparisonSpectrum = new EquidistantRamanSpectrum(DatabaseIdentifier.CreateNew(), $"{((DatabaseSpectrum)aDatabaseSpectrum).Caption} (Demix)", ((DatabaseSpectrum)aDatabaseSpectrum).ExcitationWavelength, aSearchSpectrumMappedWithoutShift, resOverlapFull.Transformation);

            if (aResult.ShiftResultOrNull is not null)
            {
                // Shifts the database spectrum by the stored shift, so the display lines up with
                // the fit.
                var newData = Shift.CalculateShiftedArray(((DatabaseSpectrum)aDatabaseSpectrumEqui).YData, -aResult.ShiftResultOrNull.BestShiftWavenumbers, resOverlap.Transformation);
                aDatabaseSpectrumEqui = EquidistantHelper.Clone(aDatabaseSpectrumEqui, newData);
            }

            EquidistantRamanSpectrum ret2;
            if (aSearchInfo.ShowOriginalSearchSpectrum)
            {
                // Shows the top-weighted search spectrum scaled to the database spectrum instead
                // of the demixed sum.
                ret2 = FitHelper.FitFirstSpectrumToSecond(aDatabaseSpectrum, aDatabaseSpectrumEqui);
            }
            else
            {
                ret2 = comparisonSpectrum;
            }

            return new ComparisonResult(aDatabaseSpectrumEqui, ret2);
            #endregion Calculate demixed spectrum and result comparison
        }
    }
}
