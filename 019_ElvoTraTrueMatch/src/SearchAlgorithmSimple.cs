/*
 * Scores search spectra against database spectra and rebuilds the pair of spectra used to display
 * one stored hit. CalculateSearch walks the search spectra one at a time. For each, it hands every
 * database index to SearchAlgorithmParallelHelper, which calls CalculateSearchResult and fills the
 * shared aResult.ResultLists. CalculateSearchResult overlaps the two spectra on a common axis,
 * optionally derives and masks them, and computes an HQI, with or without a best-shift search.
 * GetComparisonSpectraOrNull repeats the overlap and mask steps for a stored result, moves the
 * shift onto the database spectrum, scales that spectrum, and pairs it with the re-preprocessed
 * original search spectrum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public class SearchAlgorithmSimple : ISearchAlgorithm
    {
        public SearchAlgorithmResult CalculateSearch(SearchAlgorithmParams aParams)
        {
            var databaseSpectra = aParams.DatabaseSpectra.DatabaseSpectraMain;

            var ct = aParams.CancellationToken;

            var progress = new ProgressReportSteps(aParams.ProgressPercentage);

            var searchSpectra = aParams.SearchInfo.SearchSpectrumListEqui;

            var aResult = new SearchAlgorithmResult(databaseSpectra.Count, searchSpectra.Count);

            // One progress step per search/database pair, e.g. 2 search spectra and 500 database
            // spectra give 1000 steps.
            progress.MaxSteps = databaseSpectra.Count * searchSpectra.Count;

            for (int aSearchSpectrumIndex = 0; aSearchSpectrumIndex < searchSpectra.Count; aSearchSpectrumIndex++)
            {
                // Cancellation is checked once per search spectrum here; ct is also passed into
                // the parallel helper for checks within a pass.
                ct.ThrowIfCancellationRequested();

                // With a single search spectrum, no per-spectrum text is set.
                if (searchSpectra.Count > 1)
                {
                    progress.Text = "Searching Spectrum " + (aSearchSpectrumIndex + 1) + " of " + searchSpectra.Count + " ...";
                }

                // Every call gets the same NumNotAllowedBecauseOfOverlap array, so overlap
                // rejections from all database spectra land in one counter set.
                SearchAlgorithmParallelHelper.CalculateSearchResultsParallel(databaseSpectra.Count, aParams.SearchInfo.NumberOfResults, aResult.ResultLists, ct, progress,
                    (int i) => CalculateSearchResult(aParams.SearchInfo, aSearchSpectrumIndex, databaseSpectra[i], i, aResult.NumNotAllowedBecauseOfOverlap));
            }
            return aResult;
        }

        /// <summary>
        /// Returns null when OverlapHelper rejects the pair (no overlap or less than
        /// MinimumOverlapWavenumbers inside the mask extents); otherwise returns a result carrying
        /// the HQI and, if used, the shift.
        /// </summary>
        public static SearchResultVM? CalculateSearchResult(SearchInformation aSearchInfo, int aSearchSpectrumIndex, EquidistantRamanSpectrum aDatabaseSpectrum, int aDatabaseSpectrumIndex, int[] aNumNotAllowedBecauseOfOverlap)
        {
            EquidistantRamanSpectrum aSearchSpectrum = aSearchInfo.SearchSpectrumListEqui[aSearchSpectrumIndex];

            // The database spectrum is wrapped in a one-element list, so its mapped values come
            // back as Data[0] next to ReferenceData.
            var aOverlapResult = OverlapHelper.CalculateOverlapOrNullAndCheckMinimumOverlap(aSearchSpectrumIndex, aSearchSpectrum, new List<EquidistantRamanSpectrum> { aDatabaseSpectrum }, aSearchInfo.MinimumOverlapWavenumbers, aSearchInfo.SearchMask.GetExtentsOrNull(), aNumNotAllowedBecauseOfOverlap);

            if (aOverlapResult == null)
            {
                return null;
            }

            var aSearchSpectrumMapped = aOverlapResult.ReferenceData;
            var aDatabaseSpectrumMapped = aOverlapResult.Data[0];

            if (aSearchInfo.UseDerivative)
            {
                // Derivation runs after mapping, so both arrays are derived on the same grid and
                // over the same length.
                MathDerivationHelper.DerivatePlusMinus2AllInplace(aSearchSpectrumMapped, aDatabaseSpectrumMapped);
            }

            // One range is already enforced by the extents given to the overlap. With several
            // ranges, e.g. 200–600 and 1000–1800, the extents cover 200–1800, and the mask removes
            // the points between 600 and 1000 from both arrays.
            if (aSearchInfo.SearchMask.Ranges.Count != 1)
            {
                var aMask = RangeMaskHelper.GenerateMaskArray(aOverlapResult.Transformation, aOverlapResult.NumValues, aSearchInfo.SearchMask);

                aSearchSpectrumMapped = RangeMaskHelper.ShrinkArrayUsingMask(aSearchSpectrumMapped, aMask);
                aDatabaseSpectrumMapped = RangeMaskHelper.ShrinkArrayUsingMask(aDatabaseSpectrumMapped, aMask);
            }

            double hqi = 0;
            Shift.Result? aShiftResultOrNull = null;

            // Closes over the mapped database array. Except for Hilbert, it first scales the given
            // search array in place to the database array. It is also the delegate that
            // Shift.CalculateBestShift calls for its candidate shifts.
            double CalculateHQI(float[] aSearchSpectrumMappedWithOrWithoutShift, Shift.HQIInfo? aHQIInfo = null)
            {
                if (aSearchInfo.HQIAlgorithm != HQIKind.Hilbert)
                {
                    SimpleFactorCorrection.FitArrayToAnotherInplace(aSearchSpectrumMappedWithOrWithoutShift, aDatabaseSpectrumMapped);
                }

                return HQICalculation.CalculateHQI(aSearchSpectrumMappedWithOrWithoutShift, aDatabaseSpectrumMapped, aSearchInfo.HQIAlgorithm);
            }

            if (aSearchInfo.UseShiftCorrection)
            {
                // The shift result is kept on the hit so GetComparisonSpectraOrNull can apply the
                // same shift later.
                aShiftResultOrNull = Shift.CalculateBestShift(CalculateHQI, aSearchSpectrumMapped, aOverlapResult.Transformation);
                hqi = aShiftResultOrNull.BestHQI;
            }
            else
            {
                hqi = CalculateHQI(aSearchSpectrumMapped);
            }

            // In a self search the database list is the search spectrum list, so
            // SearchSpectrumIndexForSelfSearch points back into SearchSpectrumListEqui.
            return new SearchResultVM(aDatabaseSpectrum)
            {
                SearchSpectrumIndex = aSearchSpectrumIndex,
                SearchSpectrumIndexForSelfSearch = aDatabaseSpectrumIndex,
                OverlapWavenumbers = aOverlapResult.OverlapWavenumbers,
                HQI = hqi,
                ShiftResultOrNull = aShiftResultOrNull
            };
        }

        /// <summary>
        /// Returns null when the database spectrum for the hit cannot be obtained. It throws if the
        /// overlap that the search found cannot be rebuilt.
        /// </summary>
        public ComparisonResult? GetComparisonSpectraOrNull(IDatabaseSpectraProvider aDatabaseSpectrumProvider, SearchInformation aSearchInfo, SearchResultVM aResult)
        {
            var aDatabaseSpectrumForComparison = getDatabaseSpectrumForComparison(aDatabaseSpectrumProvider, aSearchInfo, aResult);

            if (aDatabaseSpectrumForComparison == null)
            {
                return null;
            }

            var aSearchSpectrumForComparison = EquidistantHelper.Clone(aSearchInfo.SearchSpectrumListEqui[aResult.SearchSpectrumIndex]);

            // The search found the shift by moving the search side, so the database side moves by
            // the negated amount to get the same alignment.
            if (aResult.ShiftResultOrNull != null)
            {
                //shift the database spectrum (different to after search where we shifted the aSearchSpectrumMapped!)
                float[] shiftedYData = Shift.CalculateShiftedArray(aDatabaseSpectrumForComparison.YData, -aResult.ShiftResultOrNull.BestShiftWavenumbers, aDatabaseSpectrumForComparison.TransWavenumbers);
                aDatabaseSpectrumForComparison = EquidistantHelper.Clone(aDatabaseSpectrumForComparison, shiftedYData);
            }

            // Unlike the search, this calls Overlap directly, without the minimum-overlap check.
            var aOverlapResult = Overlap.CalculateOverlapOrNull(aSearchSpectrumForComparison, aDatabaseSpectrumForComparison, aSearchInfo.SearchMask.GetExtentsOrNull());

            if (aOverlapResult == null)
            {
                throw new Exception("aOverlapResult is null!");
            }

            var aSearchSpectrumMapped = aOverlapResult.ReferenceData;
            var aDatabaseSpectrumMapped = aOverlapResult.Data[0];

            if (aSearchInfo.SearchMask.Ranges.Count != 1)
            {
                //apply mask
                bool[] aMask = RangeMaskHelper.GenerateMaskArray(aOverlapResult.Transformation, aOverlapResult.NumValues, aSearchInfo.SearchMask);

                aSearchSpectrumMapped = RangeMaskHelper.ShrinkArrayUsingMask(aSearchSpectrumMapped, aMask);
                aDatabaseSpectrumMapped = RangeMaskHelper.ShrinkArrayUsingMask(aDatabaseSpectrumMapped, aMask);
            }

            // The factor comes from the masked overlap region only, but it scales every value of
            // the database spectrum. The values are copied with ToArray first, so the source YData
            // stays unchanged. A factor of zero or below leaves the spectrum unscaled.
            double correctionFactor = SimpleFactorCorrection.GetCorrectionFactor(aSearchSpectrumMapped, aDatabaseSpectrumMapped);

            if (correctionFactor > 0)
            {
                float[] correctedYData = aDatabaseSpectrumForComparison.YData.ToArray();
                for (int i = 0; i < aDatabaseSpectrumForComparison.NumValues; i++)
                {
                    correctedYData[i] *= (float)correctionFactor;
                }
                aDatabaseSpectrumForComparison = EquidistantHelper.Clone(aDatabaseSpectrumForComparison, correctedYData);
            }

            // The display spectrum is recomputed from OriginalSpectra at the same index, not taken
            // from the equidistant search list.
            var originalSearchSpectrum = PreprocessingCache.CalculateWithoutConsiderOptimize(aSearchInfo.SearchOptions, aSearchInfo.OriginalSpectra[aResult.SearchSpectrumIndex]);

            return new ComparisonResult(aDatabaseSpectrumForComparison, originalSearchSpectrum);
        }

        /// <summary>
        /// Self searches read from the search list by SearchSpectrumIndexForSelfSearch; other
        /// searches look up DatabaseResultID through the provider, which may yield null.
        /// </summary>
        private static EquidistantRamanSpectrum? getDatabaseSpectrumForComparison(IDatabaseSpectraProvider aDatabaseSpectraProvider, SearchInformation aSearchInfo, SearchResultVM aResult)
        {
            if (aSearchInfo.SearchKind == SearchKind.Self)
            {
                return EquidistantHelper.Clone(aSearchInfo.SearchSpectrumListEqui[aResult.SearchSpectrumIndexForSelfSearch]);
            }

            var aDatabaseSpectrum = aDatabaseSpectraProvider.GetPreparedSearchSpectrumFromCacheOrDatabaseByIdentifierOrNull(aSearchInfo, aResult.DatabaseResultID);

            if (aDatabaseSpectrum != null)
            {
                return EquidistantHelper.Clone(aDatabaseSpectrum);
            }
            return null;
        }
    }
}
