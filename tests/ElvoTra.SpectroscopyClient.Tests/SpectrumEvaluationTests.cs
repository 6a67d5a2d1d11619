/*
 * Checks the spectrum evaluation functions on synthetic 1024-pixel spectra: peak finding, noise
 * and background estimation, integration-time optimization, accumulation and cosmic ray removal.
 * MakeSpectrum is the shared generator and Baseline its known noiseless background, so tests
 * compare their results with Baseline at chosen pixels. The optimizer tests pass delegates that
 * render a line whose height grows with the requested integration time, and some of them record
 * each time asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.SpectrumEvaluation;
using Xunit;

namespace ElvoTra.SpectroscopyClient.Tests
{
    public class SpectrumEvaluationTests
    {
        /// <summary>
        /// 1024 pixels: a sloped baseline with a broad hump, gaussian noise of the given deviation
        /// and optionally one narrow line.
        /// </summary>
        internal static float[] MakeSpectrum(int aSeed, double aNoise, double aPeakPosition, double aPeakHeight, double aPeakSigma = 3)
        {
            // A fixed seed makes each spectrum reproducible, and different seeds give independent
            // noise.
            var random = new Random(aSeed);
            return Enumerable.Range(0, 1024).Select(i =>
            {
                // Box-Muller transform to a standard normal value; 1 - NextDouble lies in (0, 1],
                // so the logarithm never sees 0.
                double gauss = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
                double baseline = Baseline(i);
                double peak = aPeakHeight * Math.Exp(-Math.Pow(i - aPeakPosition, 2) / (2 * aPeakSigma * aPeakSigma));
                return (float)(baseline + peak + aNoise * gauss);
            }).ToArray();
        }

        /// <summary>
        /// At pixel 400 this is 500 + 80 + 200·e^-0.125 ≈ 756.5.
        /// </summary>
        internal static double Baseline(int i) => 500 + 0.2 * i + 200 * Math.Exp(-Math.Pow(i - 600, 2) / (2 * 400.0 * 400.0));

        [Fact]
        public void Peak_noise_and_background_of_a_generated_spectrum_are_found()
        {
            var spectrum = MakeSpectrum(1, 5, 400.3, 2000);

            var peak = SpectrumEvaluationFunctions.CalculatePeak(spectrum, new DoubleRange(350, 450), SpectrumEvaluationFunctions.LocalNoiseCalculator_MedianNoiseOverCompleteSpectrum);
            Assert.Equal(400.3, peak.SubPixelPeakPosition, 1);
            Assert.Equal(400.3, peak.CenterOfMass, 0);
            // The raw spectrum reaches about 2757 at the line (756.5 + 2000), so this range holds
            // only for the height above the background.
            Assert.InRange(peak.MaxValueOfSpectrum.Value, 1900, 2100);

            var noise = Statistics(SpectrumEvaluationFunctions.GetSpectrumNoise(spectrum));
            // The median of the noise values must lie near the generated deviation of 5.
            Assert.InRange(noise, 4, 6);

            var background = SpectrumEvaluationFunctions.SubtractSpectrumBackground(spectrum).SubtractedBackground;
            // Pixel 400 lies under the line, so the estimated background must pass beneath the
            // line rather than follow it.
            foreach (var pixel in new[] { 100, 400, 600, 900 })
                Assert.InRange(background[pixel] - Baseline(pixel), -30, 30);
        }

        private static double Statistics(IEnumerable<float> aValues) => MathNet.Numerics.Statistics.Statistics.Median(aValues);

        [Fact]
        public async Task Integration_time_is_scaled_until_the_peak_reaches_the_desired_height()
        {
            // The line grows by 200000 counts per second: 1 ms gives about 200 counts, so the
            // optimizer scales the time by 20000 / peak to about 100 ms, where the peak lies
            // within 80-120 % of 20000 and the time is kept.
            var acquiredTimes = new List<TimeSpan>();
            // Each call records its time and uses the call count as its seed, so every acquisition
            // gets fresh noise.
            GetSpectrumWithIntegrationTime acquire = (time, accumulations, strategy, ct, background) =>
            {
                acquiredTimes.Add(time);
                return Task.FromResult(MakeSpectrum(acquiredTimes.Count, 3, 500, 200000 * time.TotalSeconds).ToSpectrumWithIntegrationTime(time));
            };

            var result = await OptimizeIntegrationTimeForSpectrum.OptimizeIntegrationTimeAndGetSpectrum(acquire, 1, new Accumulate_Spectra_without_Highest_Pixel_Values(),
                new DoubleRange(450, 550), new OptimizeIntegrationTimeForAbsoluteMaximumPeakHeight(TimeSpan.FromSeconds(15), 20000), CancellationToken.None, null);

            // One acquisition at the start time and one at the scaled time; a third would mean the
            // first scaling missed the accepted range.
            Assert.Equal(2, acquiredTimes.Count);
            Assert.Equal(acquiredTimes[1], result.IntegrationTime);
            Assert.InRange(result.IntegrationTime.TotalMilliseconds, 80, 120);
            // At 100 ms the line adds 20000 counts above the baseline, and the range allows ±20 %.
            Assert.InRange(result.Spectrum.Max() - Baseline(500), 16000, 24000);
        }

        [Fact]
        public async Task Integration_time_beyond_the_maximum_fails()
        {
            // At 2000 counts per second, 20000 counts need 10 s, beyond the 1 s maximum, so the
            // optimizer throws.
            GetSpectrumWithIntegrationTime acquire = (time, accumulations, strategy, ct, background) =>
                Task.FromResult(MakeSpectrum(1, 3, 500, 2000 * time.TotalSeconds).ToSpectrumWithIntegrationTime(time));

            await Assert.ThrowsAsync<SpectrumEvaluationException>(() => OptimizeIntegrationTimeForSpectrum.OptimizeIntegrationTimeAndGetSpectrum(acquire, 1, new Accumulate_Spectra_without_Highest_Pixel_Values(),
                new DoubleRange(450, 550), new OptimizeIntegrationTimeForAbsoluteMaximumPeakHeight(TimeSpan.FromSeconds(1), 20000), CancellationToken.None, null));
        }

        [Fact]
        public async Task Optimal_height_search_acquires_at_the_maximum_time_and_halves_a_saturated_time()
        {
            // 26000 counts per second: the shorter times are too weak and propose more than the
            // 1 s maximum, where the peak is within 80 % of 30000 and below 45000.
            var acquiredTimes = new List<TimeSpan>();
            GetSpectrumWithIntegrationTime weak = (time, accumulations, strategy, ct, background) =>
            {
                acquiredTimes.Add(time);
                // At 1 s the line reaches 26000 counts, which is at least 80 % of 30000 (24000)
                // and below 45000.
                return Task.FromResult(MakeSpectrum(acquiredTimes.Count, 10, 500, 26000 * time.TotalSeconds).ToSpectrumWithIntegrationTime(time));
            };
            var atMaximum = await OptimizeIntegrationTimeForSpectrum.OptimizeIntegrationTimeAndGetSpectrum(weak, 1, new Accumulate_Spectra_without_Highest_Pixel_Values(),
                new DoubleRange(450, 550), new OptimizeIntegrationTimeForOptimalPeakHeight(TimeSpan.FromSeconds(1), 30000), CancellationToken.None, null);
            Assert.Equal(TimeSpan.FromSeconds(1), atMaximum.IntegrationTime);
            Assert.Equal(TimeSpan.FromSeconds(1), acquiredTimes.Last());

            // The line shows only from 2 ms on, so the time proposed after 1 ms saturates at 60000
            // counts; halving it reaches 24000-45000 counts, i.e. 40-75 ms.
            GetSpectrumWithIntegrationTime late = (time, accumulations, strategy, ct, background) =>
                Task.FromResult(MakeSpectrum(1, 3, 500, time.TotalMilliseconds < 2 ? 0 : Math.Min(600000 * time.TotalSeconds, 60000)).ToSpectrumWithIntegrationTime(time));
            // If the optimizer doesn't settle within 5 s, the token cancels it and the test fails
            // instead of hanging.
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
            {
                var halved = await OptimizeIntegrationTimeForSpectrum.OptimizeIntegrationTimeAndGetSpectrum(late, 1, new Accumulate_Spectra_without_Highest_Pixel_Values(),
                    new DoubleRange(450, 550), new OptimizeIntegrationTimeForOptimalPeakHeight(TimeSpan.FromSeconds(15), 30000), cts.Token, null);
                Assert.InRange(halved.IntegrationTime.TotalMilliseconds, 40, 75);
            }
        }

        [Fact]
        public void Accumulation_drops_the_cosmic_spike()
        {
            // Four spectra with a line of 1000 at pixel 300, one of which gets a 5000-count spike
            // at pixel 700.
            var spectra = Enumerable.Range(0, 4).Select(i => MakeSpectrum(i, 2, 300, 1000)).ToList();
            spectra[2][700] += 5000;

            // The line must stay about 1000 above the baseline, so the result is on the scale of a
            // single spectrum rather than a sum of four, and the spike is left out.
            var accumulated = new Accumulate_Spectra_without_Highest_Pixel_Values().AccumulateSpectrum(spectra);

            Assert.InRange(accumulated[700] - Baseline(700), -10, 10);
            Assert.InRange(accumulated[300] - Baseline(300), 980, 1010);
        }

        [Fact]
        public void Cosmic_ray_removal_interpolates_only_the_spike()
        {
            var spectra = Enumerable.Range(0, 3).Select(i => MakeSpectrum(i, 2, 300, 1000)).ToList();
            spectra[1][700] += 5000;
            spectra[1][701] += 2000;

            var result = CosmicRayRemovalForSpectrumList.Calculate(spectra, new CosmicRayRemovalForSpectrumList.Settings());

            var marked = Enumerable.Range(0, 1024).Where(i => result.SpikeMasks[1][i]).ToList();
            // The mask must cover both spiked pixels and nothing outside 698-703, so the line at
            // 300 isn't taken for a spike.
            Assert.True(marked.Contains(700) && marked.Contains(701) && marked.All(i => i >= 698 && i <= 703));
            Assert.False(result.SpikeMasks[0].Any(x => x) || result.SpikeMasks[2].Any(x => x));
            // The masked pixel is replaced by a value near the baseline.
            Assert.InRange(result.InterpolatedSpectra[1][700] - Baseline(700), -10, 10);
        }
    }
}
