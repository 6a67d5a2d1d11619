/*
 * Supplies spectra for a calibration run, finding an integration time once per emission wavelength
 * and reusing it afterwards. The first request for a wavelength runs the optimizer with three
 * accumulations and caches the time it finds. If the configured accumulation count is also three,
 * that spectrum is returned directly. Otherwise, and on every later request for the same
 * wavelength, a new measurement is taken through the callback at the cached time with the
 * configured count. RemoveCosmicsFromSpectraThenAccumulate is an accumulation strategy that
 * removes cosmic rays from each single spectrum before summing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrumEvaluation;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    public class SpectrumProviderWithIntegrationTimeOptimizer
    {
        private readonly GetSpectrumWithIntegrationTime SpectrumWithIntegrationTimeCallback;

        private readonly int NumberOfAccumulationsPerSpectrum;
        private readonly ISpectrumAccumulationStrategy spectrumAccumulationStrategy;
        private readonly IEnumerable<float> BackgroundSpectrumOrNull;
        private readonly IntegrationTimeOptimizationAlgorithm IntegrationTimeOptimizer;

        /// <summary>
        /// Per-instance cache keyed by Wavelength equality. Entries are never removed, so an
        /// instance reuses the same time for as long as it lives, while a new instance starts
        /// empty.
        /// </summary>
        private readonly IDictionary<Wavelength, TimeSpan> OptimalIntegrationTimeForEmissionWavelength;

        public SpectrumProviderWithIntegrationTimeOptimizer(GetSpectrumWithIntegrationTime aGetSpectrumCallback, int nrOfSpectraToAccumulate, ISpectrumAccumulationStrategy accumulationStrategy,
            IEnumerable<float> aBackgroundSpectrumOrNull, IntegrationTimeOptimizationAlgorithm integrationTimeOptimizer)
        {
            SpectrumWithIntegrationTimeCallback = aGetSpectrumCallback;
            NumberOfAccumulationsPerSpectrum = nrOfSpectraToAccumulate;
            spectrumAccumulationStrategy = accumulationStrategy;
            BackgroundSpectrumOrNull = aBackgroundSpectrumOrNull;
            IntegrationTimeOptimizer = integrationTimeOptimizer;
            OptimalIntegrationTimeForEmissionWavelength = new Dictionary<Wavelength, TimeSpan>();
        }

        public async Task<SpectrumWithIntegrationTime> GetSpectrumAtOptimizedTime(Wavelength emissionLineWavelength, DoubleRange spectrumEvaluationRange_Pixels, CancellationToken cancelToken)
        {
            var hasFoundOptimalIntegrationTime = OptimalIntegrationTimeForEmissionWavelength.TryGetValue(emissionLineWavelength, out var optimizedIntegrationTime);

            if (!hasFoundOptimalIntegrationTime)
            {
                // Optimization always uses three accumulations, whatever count was configured.
                var AccumulationsForIntegrationTimeOptimization = 3;

                //Call the function and wait for the result:
                var SpectrumAtOptIntegrationTime_With_Accumulations = await OptimizeIntegrationTimeForSpectrum.OptimizeIntegrationTimeAndGetSpectrum(SpectrumWithIntegrationTimeCallback, AccumulationsForIntegrationTimeOptimization, spectrumAccumulationStrategy, spectrumEvaluationRange_Pixels, IntegrationTimeOptimizer, cancelToken, BackgroundSpectrumOrNull);

                optimizedIntegrationTime = SpectrumAtOptIntegrationTime_With_Accumulations.IntegrationTime;
                // The time is cached only after the optimizer returns; if it throws or is
                // cancelled, nothing is stored and the next call tries again.
                OptimalIntegrationTimeForEmissionWavelength[emissionLineWavelength] = optimizedIntegrationTime;

                // With three configured accumulations, the optimizer's spectrum is reused. With
                // ten, for example, the optimizer runs with three and then a second measurement is
                // taken with ten.
                if (this.NumberOfAccumulationsPerSpectrum == AccumulationsForIntegrationTimeOptimization)
                    return SpectrumAtOptIntegrationTime_With_Accumulations;
            }

            // Take measurement at optimized integration time
            var calculatedSpectrum = await SpectrumWithIntegrationTimeCallback(optimizedIntegrationTime, this.NumberOfAccumulationsPerSpectrum, this.spectrumAccumulationStrategy, cancelToken, this.BackgroundSpectrumOrNull);
            var accumulatedCalculatedSpectrum = calculatedSpectrum.Spectrum;
            
            // The callback's spectrum is wrapped again together with the cached time that was used
            // to take it.
            return OptimizeIntegrationTimeForSpectrum.ToSpectrumWithIntegrationTime(accumulatedCalculatedSpectrum, optimizedIntegrationTime);
        }
    }

    /// <summary>
    /// A recommended <see cref="ISpectrumAccumulationStrategy"/> if the number of spectra to accumulate 
    /// is much larger than 1.
    /// <para>Applies cosmic ray removal to the single spectra before adding them up which gives
    /// a much better results than removing cosmics from the accumulated spectrum after.</para>
    /// </summary>
    public sealed class RemoveCosmicsFromSpectraThenAccumulate : ISpectrumAccumulationStrategy
    {
        readonly CosmicRayRemovalForSpectrumList.Settings crrSettings;

        /// <summary>
        /// If no settings are given, default settings are used.
        /// </summary>
        public RemoveCosmicsFromSpectraThenAccumulate(CosmicRayRemovalForSpectrumList.Settings settings = null)
        {
            // A null argument falls back to default cosmic ray removal settings.
            if (settings == null)
                crrSettings = new CosmicRayRemovalForSpectrumList.Settings();
            else
                crrSettings = settings;
        }

        public float[] AccumulateSpectrum(List<float[]> singleSpectra)
        {
            // Cosmic ray removal works across the whole list of single spectra. Only the resulting
            // interpolated spectra are summed.
            var crrResult = ElvoTra.Base.CosmicRayRemovalForSpectrumList.Calculate(singleSpectra, crrSettings);
            var accumulatedSpectrum = SpectrumEvaluationFunctions.AccumulateSpectra(crrResult.InterpolatedSpectra, true);
            return accumulatedSpectrum.ToArray();
        }
    }
}
