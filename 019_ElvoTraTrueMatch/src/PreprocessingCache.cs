/*
 * Turns raw, arbitrarily spaced search spectra into preprocessed equidistant spectra, and keeps
 * the last result so repeated calls can skip the work. UpdateAndGetCache is the entry point. For
 * each spectrum it runs optional Gauss stacking, then interpolation to equal spacing, then
 * optional background removal, in that order. The cached list is shared between calls. It is
 * dropped only by ClearCache or replaced by a rebuild.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using ElvoTra.Base.GaussStack;
using System.Linq;
using ElvoTra.TrueMatch.Contracts;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class PreprocessingCache
    {
        private List<EquidistantRamanSpectrum> cachedPreprocessedSpectra;

        public void ClearCache() => cachedPreprocessedSpectra = null;

        public List<EquidistantRamanSpectrum> UpdateAndGetCache(List<ArbitrarySpacedRamanSpectrumDB> aSearchSpectraOriginal, PreProcessingOptionsVM aPreprocessingOptions, IProgress<string> aStringProgress, IProgress<IProgressReportPercentage> aProgress)
        {
            // The cache is reused only when the counts match and every identifier matches at the
            // same position. For example, cached [A,B,C] against input [A,C,B] fails at index 1
            // and forces a full rebuild. The options passed in take no part in this check, so
            // ClearCache is what forces recomputation after they change.
            if (cachedPreprocessedSpectra != null && cachedPreprocessedSpectra.Count == aSearchSpectraOriginal.Count)
            {
                var databasesHaveSameOrder = true;
                for (int i = 0; i < cachedPreprocessedSpectra.Count; i++)
                {
                    if (!cachedPreprocessedSpectra[i].Identifier.Equals(aSearchSpectraOriginal[i].Identifier))
                    {
                        databasesHaveSameOrder = false;
                        break;
                    }
                }
                if (databasesHaveSameOrder) return cachedPreprocessedSpectra;
            }
            var cachedPreprocessedSpectraArray = new EquidistantRamanSpectrum[aSearchSpectraOriginal.Count];
            aStringProgress.Report("Search Spectra Preprocessing");
            var steps = new ProgressReportSteps(aSearchSpectraOriginal.Count, aProgress);
            // Each iteration writes only its own array slot, so results keep input order without
            // locking. Progress advances once per spectrum.
            Parallel.For(0, aSearchSpectraOriginal.Count, new ParallelOptions() { MaxDegreeOfParallelism = ProcessHelper.DefaultMaxDegreeOfParallelism }, i =>
            {
                var specConsOpt = calculateConsiderOptimize(aPreprocessingOptions, aSearchSpectraOriginal[i]);
                cachedPreprocessedSpectraArray[i] = specConsOpt;
                steps.AddToCurrentStep();
            });
            cachedPreprocessedSpectra = cachedPreprocessedSpectraArray.ToList();
            return cachedPreprocessedSpectra;
        }

        /// <summary>
        /// Runs the same steps as calculateConsiderOptimize minus the Gauss stacking, so
        /// OptimizeHQI has no effect here.
        /// </summary>
        public static EquidistantRamanSpectrum CalculateWithoutConsiderOptimize(PreProcessingOptionsVM aPreprocessingOptions, ArbitrarySpacedRamanSpectrumDB aSearchSpectrum)
        {
            var begrenzendInterpoliert = ArbitrarySpacedHelper.CreateEquidistantRamanSpectrum(aSearchSpectrum);
            return calculateBackgroundSubtraction(aPreprocessingOptions, begrenzendInterpoliert);
        }

        private static EquidistantRamanSpectrum calculateConsiderOptimize(PreProcessingOptionsVM aPreprocessingOptions, ArbitrarySpacedRamanSpectrumDB aSearchSpectrum)
        {
            aSearchSpectrum = calculateGaussStacking(aPreprocessingOptions, aSearchSpectrum);
            var begrenzendInterpoliert = ArbitrarySpacedHelper.CreateEquidistantRamanSpectrum(aSearchSpectrum);
            return calculateBackgroundSubtraction(aPreprocessingOptions, begrenzendInterpoliert);
        }

        private static ArbitrarySpacedRamanSpectrumDB calculateGaussStacking(PreProcessingOptionsVM aPreprocessingOptions, ArbitrarySpacedRamanSpectrumDB aArbitrarySpacedHQIImproved)
        {
            // Stacking applies only when the options are the database-search kind with OptimizeHQI
            // on. Any other options object leaves the spectrum as passed.
            if (aPreprocessingOptions is DatabaseSearchOptionsVM lDatabaseSearchOptions && lDatabaseSearchOptions.OptimizeHQI.Value)
            {
                var lGaussStacked = GaussStackCalculator.Calculate(aArbitrarySpacedHQIImproved.YData);
                aArbitrarySpacedHQIImproved = ArbitrarySpacedHelper.CloneWithoutMetaData(aArbitrarySpacedHQIImproved, lGaussStacked);
            }
            return aArbitrarySpacedHQIImproved;
        }

        private static EquidistantRamanSpectrum calculateBackgroundSubtraction(PreProcessingOptionsVM aPreprocessingOptions, EquidistantRamanSpectrum aSpectrum)
        {
            if (aPreprocessingOptions.RemoveBackground.Value) aSpectrum = DataPreprocessing.RemoveBackground(aSpectrum, aPreprocessingOptions.BackgroundSubtractionShapeSize.Value);
            return aSpectrum;
        }
    }
}
