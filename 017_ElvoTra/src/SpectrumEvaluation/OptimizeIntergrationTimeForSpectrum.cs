/*
 * Finds an integration time at which a spectrum's peak lands in an accepted band. It does this by
 * acquiring at a trial time, judging the result, and retrying at the time the judge proposes.
 * OptimizeIntegrationTimeAndGetSpectrum drives the loop, starting at 1 ms. The two
 * IntegrationTimeOptimizationAlgorithm implementations judge a background-subtracted spectrum
 * against noise, a target peak and a ceiling, and each returns an IntegrationTimeOptimizerResult
 * holding the next time and the reason for it. Both scale times up through
 * ProposeNewIntegrationTime_Or_MaximumIntegrationTime, which clamps to their maximum, and both
 * halve times directly when the peak is too high.
 */
using System;
using System.Linq;
using ElvoTra.Base;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;

namespace ElvoTra.SpectrumEvaluation
{
    public static class OptimizeIntegrationTimeForSpectrum
    {
	    /// <summary>
	    /// Repeats acquire-and-check until the algorithm reports OptimalIntegrationTimeFound, or
	    /// until an exception or cancellation ends it. Failures from the algorithm are rethrown as
	    /// SpectrumEvaluationException carrying the full spectrum and the time it was acquired at.
	    /// The returned spectrum is the full one, not just the evaluation range.
	    /// </summary>
	    public static async Task<SpectrumWithIntegrationTime> OptimizeIntegrationTimeAndGetSpectrum(
				GetSpectrumWithIntegrationTime getSpectrumCallback,
				int spectrumAccumulations,
				ISpectrumAccumulationStrategy accumulationStrategy,
				DoubleRange evaluationRange,
				IntegrationTimeOptimizationAlgorithm optimizerAlgorithm,
				CancellationToken cancelToken,
				IEnumerable<float> BackgroundSpectrumOrNull)
	    {
		    // Starting at 1 ms means a source that is already too bright fails at the first check,
		    // because both algorithms refuse to halve at 1 ms or less.
		    var integrationTime = TimeSpan.FromMilliseconds(1);
		    SpectrumWithIntegrationTime spectrum;
		    IntegrationTimeOptimizerResult proposedResult;
		    
		    do
		    {
			    // The accumulation count, strategy, token and background are passed unchanged on
			    // every pass; only the trial time varies between iterations.
			    spectrum = await getSpectrumCallback(integrationTime, spectrumAccumulations, accumulationStrategy, cancelToken, BackgroundSpectrumOrNull);
			    // Noise is taken from the whole spectrum, not the evaluation range, and is handed
			    // to the algorithm, which treats ten times it as the threshold for a real peak.
			    var spectrumNoise = SpectrumEvaluationFunctions.LocalNoiseCalculator_MedianNoiseOverCompleteSpectrum(SpectrumEvaluationFunctions.GetSpectrumNoise(spectrum.Spectrum), new DoubleRange(0, 0));

			    // Only the part inside evaluationRange is judged, so a peak outside it never
			    // steers the time. The trimmed spectrum is tagged with the time it was acquired
			    // at, which the maximum-time check below compares with the proposal.
			    var spectrum_and_time = SpectrumEvaluationFunctions.GetEvaluatableRange(spectrum.Spectrum, evaluationRange).ToSpectrumWithIntegrationTime(integrationTime);
			    
			    try
			    {
				    // integrationTime is overwritten only after the check returns, so inside both
				    // catch blocks it still holds the time of the spectrum that failed.
				    proposedResult = optimizerAlgorithm.CheckSpectrumWithIntegrationTime(spectrum_and_time, spectrumNoise);
				    integrationTime = proposedResult.OptimizedIntegrationTime;
				}
			    catch (NotImplementedException ex)
			    {
					// An algorithm's fall-through NotImplementedException becomes a
					// SpectrumEvaluationException, so failures of the search surface as one
					// exception type.
					throw new SpectrumEvaluationException(spectrum.Spectrum, integrationTime, ex.Message);
				}
			    catch (SpectrumEvaluationException ex)
			    {
				    // Rewrapping adds the range to the message, e.g. "Checking spectrum in range
				    // 400-700 failed: ...". It also replaces the trimmed spectrum the algorithm
				    // attached with the full one.
				    throw new SpectrumEvaluationException(spectrum.Spectrum, integrationTime, String.Format("Checking spectrum in range {0}-{1} failed: {2}", evaluationRange.Min, evaluationRange.Max, ex.Message));
			    }

			    // On success integrationTime equals the time just acquired, because both
			    // algorithms return the current time with OptimalIntegrationTimeFound.
			    if (proposedResult.IsOptimizedTimeOptimal)
			    {
				    break;
			    }

			    // Reaching the maximum time again after acquiring at it is final; looping again would
			    // only repeat the same acquisition.
			    if (proposedResult.criterium == IntegrationTimeOptimizerCriterium.MaximalIntegrationTimeReached &&
				    spectrum_and_time.IntegrationTime >= integrationTime)
			    {
				    // Example: with a 500 ms maximum, a 200 ms spectrum proposes 600 ms, which is
				    // clamped to 500 ms and the loop continues. If the 500 ms spectrum again
				    // proposes beyond it, then 500 >= 500 and this throws.
				    throw new SpectrumEvaluationException(spectrum.Spectrum, integrationTime, String.Format("Maximum Integration Time {0} reached, but peak height is not optimal: {1}", integrationTime, proposedResult.criterium));
			    }

			    // Cancellation is checked once per pass, after the judgement; the callback also
			    // receives the token for the acquisition itself.
			    cancelToken.ThrowIfCancellationRequested();

			} while (!proposedResult.IsOptimizedTimeOptimal);

		    // Pairs the last full spectrum with integrationTime, which here is the time that
		    // spectrum was acquired at.
		    return spectrum.Spectrum.ToSpectrumWithIntegrationTime(integrationTime);
	    }

	    /// <summary>
	    /// do not call directly, since this would skip certain spectrum checks.
	    /// </summary>
	    internal static IntegrationTimeOptimizerResult ProposeNewIntegrationTime_Or_MaximumIntegrationTime(TimeSpan previousIntegrationTime, float timeMultiplier, IntegrationTimeOptimizerCriterium criteriumWhenBelowMaximum, TimeSpan aMaximumIntegrationTime)
	    {
		    // Example: a previous time of 10 ms with multiplier 5 gives 50 ms; 1 ms with
		    // multiplier 100 gives 100 ms.
		    var proposedIntegrationTime = TimeSpan.FromSeconds(previousIntegrationTime.TotalSeconds * timeMultiplier);
		    // If scaling leaves the millisecond count unchanged, as with a multiplier of exactly
		    // 1, the time is doubled instead so the search still moves: 1 ms with multiplier 1
		    // gives 2 ms.
		    if (proposedIntegrationTime.TotalMilliseconds == previousIntegrationTime.TotalMilliseconds)
		    {
			    proposedIntegrationTime = TimeSpan.FromMilliseconds(previousIntegrationTime.TotalMilliseconds * 2);
		    }

		    // A proposal above the maximum is clamped to the maximum and marked
		    // MaximalIntegrationTimeReached, which ends the caller's loop with an exception once a
		    // spectrum taken at the maximum is still not optimal.
		    if (proposedIntegrationTime <= aMaximumIntegrationTime)
		    {
			    return new IntegrationTimeOptimizerResult(proposedIntegrationTime, criteriumWhenBelowMaximum);
		    }
		    else
		    {
			    // Example: 200 ms times 3 with a 500 ms maximum gives 600 ms, so 500 ms is
			    // returned instead.
			    return new IntegrationTimeOptimizerResult(aMaximumIntegrationTime, IntegrationTimeOptimizerCriterium.MaximalIntegrationTimeReached);
		    }
	    }

	    public static SpectrumWithIntegrationTime ToSpectrumWithIntegrationTime(this IEnumerable<float> aSpectrum, TimeSpan aIntegrationTime)
	    {
		    return new SpectrumWithIntegrationTime(aSpectrum, aIntegrationTime);
	    }
    }

    /// <summary>
    /// Judges a spectrum against a target peak height. A peak is accepted from 0.8 times the target
    /// (inclusive) up to the ceiling (exclusive); the ceiling defaults to 45000 counts.
    /// </summary>
    public class OptimizeIntegrationTimeForOptimalPeakHeight : IntegrationTimeOptimizationAlgorithm
    {
	    private readonly float Optimal_PeakHeight_cnts;
	    /// <summary>
	    /// A peak counts as signal only when it exceeds ten times the noise; at or below that the
	    /// spectrum is treated as having no usable peak.
	    /// </summary>
	    private const float Is_PeakHeight_Above_Noise_Factor = 10f;
	    private readonly float Maximal_Allowed_PeakHeight_cnts;
	    private readonly TimeSpan Maximum_IntegrationTime;


		/// <summary>
		/// No check ties the ceiling to the target. With a target of 30000 and the default ceiling,
		/// the accepted band runs from 24000 up to just below 45000.
		/// </summary>
		public OptimizeIntegrationTimeForOptimalPeakHeight(TimeSpan aMaximumIntegrationTime, float aOptimalPeakHeight, float maxAllowedPeakHeight = 45000)
	    {
		    Optimal_PeakHeight_cnts = aOptimalPeakHeight;
		    Maximal_Allowed_PeakHeight_cnts = maxAllowedPeakHeight;
		    Maximum_IntegrationTime = aMaximumIntegrationTime;
		}

	    public double MaximumAcceptablePeakHeight
	    {
		    get
		    {
			    return Maximal_Allowed_PeakHeight_cnts;
		    }
	    }

	    public IntegrationTimeOptimizerResult CheckSpectrumWithIntegrationTime(SpectrumWithIntegrationTime spectrum_and_time, float spectrumNoise)
	    {
		    // The peak is taken after background subtraction, so the judged height is relative to
		    // background, not raw counts.
		    var spectrumpeakAndIndex = spectrum_and_time.Spectrum.SubtractSpectrumBackground().SpectrumWithoutBackground.MaxWithIndex();

		    if (spectrumpeakAndIndex.Value <= spectrumNoise*Is_PeakHeight_Above_Noise_Factor)
		    {
			    // Without a real peak, the time grows by target / (10 · noise) · 1.5, capped at
			    // 100. Example: target 30000 and noise 20 give 225, capped to 100, so 1 ms becomes
			    // 100 ms; noise 1000 gives 4.5.
			    var nextTimeMultiplier = Math.Min(Optimal_PeakHeight_cnts / (spectrumNoise * Is_PeakHeight_Above_Noise_Factor) * 1.5f, 100f); // at max factor 100
			    
			    // A multiplier below 1 means ten times the noise already exceeds 1.5 times the
			    // target (e.g. target 30000 and noise 5000 give 0.9), so the search stops here.
			    if (nextTimeMultiplier < 1)
			    {
				    throw new SpectrumEvaluationException(spectrum_and_time.Spectrum, spectrum_and_time.IntegrationTime, String.Format("Spectrum Noise too high: {0}, IntegrationTime {1}[s]", spectrumNoise, spectrum_and_time.IntegrationTime.TotalSeconds));
			    }
			    return OptimizeIntegrationTimeForSpectrum.ProposeNewIntegrationTime_Or_MaximumIntegrationTime(spectrum_and_time.IntegrationTime, nextTimeMultiplier, IntegrationTimeOptimizerCriterium.noAdequatePeakToOptimizeFound, Maximum_IntegrationTime);
		    }

		    if (spectrumpeakAndIndex.Value < Optimal_PeakHeight_cnts*0.8)
		    {
			    // The multiplier aims straight at the target: a 6000-count peak at 10 ms with
			    // target 30000 gives 5, so 50 ms is tried next.
			    var nextTimeMultiplier = Optimal_PeakHeight_cnts / spectrumpeakAndIndex.Value;
			    if ( nextTimeMultiplier < 1 )
			    {
				    throw new Exception("Das macht keinen Sinn.");
			    }
			    return OptimizeIntegrationTimeForSpectrum.ProposeNewIntegrationTime_Or_MaximumIntegrationTime(spectrum_and_time.IntegrationTime, nextTimeMultiplier, IntegrationTimeOptimizerCriterium.PeakHeightTooLow, Maximum_IntegrationTime);
		    }

		    // The time is returned unchanged, so the caller's loop stops at the time it acquired
		    // at.
		    if ( spectrumpeakAndIndex.Value >= (0.8 * Optimal_PeakHeight_cnts) &&
			    spectrumpeakAndIndex.Value < this.MaximumAcceptablePeakHeight )
		    {
			    return new IntegrationTimeOptimizerResult(spectrum_and_time.IntegrationTime, IntegrationTimeOptimizerCriterium.OptimalIntegrationTimeFound);
		    }

		    // PeakHeightTooHigh halves the current time; at 1 ms or less there is no shorter
		    // time to try.
		    if (spectrumpeakAndIndex.Value > MaximumAcceptablePeakHeight)
		    {
			    if (spectrum_and_time.IntegrationTime.TotalMilliseconds <= 1)
			    {
				    throw new SpectrumEvaluationException(spectrum_and_time.Spectrum, spectrum_and_time.IntegrationTime, String.Format("Spectrum Intensity too high: {0} at lowest IntegrationTime {1}[s]", spectrumpeakAndIndex.Value, spectrum_and_time.IntegrationTime.TotalSeconds));
			    }
			    // Example: a too-high peak at 40 ms proposes 20 ms. Halving is not clamped and
			    // goes straight back to the loop.
			    return new IntegrationTimeOptimizerResult(TimeSpan.FromSeconds(spectrum_and_time.IntegrationTime.TotalSeconds / 2),IntegrationTimeOptimizerCriterium.PeakHeightTooHigh);
		    }

		    // The caller's loop rewraps this as a SpectrumEvaluationException carrying the full
		    // spectrum.
		    throw new NotImplementedException("OptimizeIntegrationTimeForOptimalPeakHeight - Unerwarteter Zustand");
	    }
    }

	/// <summary>
	/// Follows the same decision steps as OptimizeIntegrationTimeForOptimalPeakHeight, but the band
	/// is centred on a desired peak and spans 0.8 to 1.2 times it, both ends inclusive. Example:
	/// desired 40000 accepts peaks from 32000 to 48000.
	/// </summary>
	public class OptimizeIntegrationTimeForAbsoluteMaximumPeakHeight : IntegrationTimeOptimizationAlgorithm
	{
		private readonly float Desired_Peak_Height;
		private const float Is_PeakHeight_Above_Noise_Factor = 10f;
		private readonly TimeSpan Maximum_IntegrationTime;
		public OptimizeIntegrationTimeForAbsoluteMaximumPeakHeight(TimeSpan aMaximumIntegrationTime, float maximumPeakHeight)
		{
			Desired_Peak_Height = maximumPeakHeight;
			Maximum_IntegrationTime = aMaximumIntegrationTime;
		}

		public double MaximumAcceptablePeakHeight
		{
			get
			{
				return Desired_Peak_Height * 1.2; // 120% of the desired peak height
			}
		}

		public IntegrationTimeOptimizerResult CheckSpectrumWithIntegrationTime(SpectrumWithIntegrationTime spectrum_and_time, float spectrumNoise)
		{
			var spectrumpeakAndIndex = spectrum_and_time.Spectrum.SubtractSpectrumBackground().SpectrumWithoutBackground.MaxWithIndex();

			if (spectrumpeakAndIndex.Value <= spectrumNoise * Is_PeakHeight_Above_Noise_Factor)
			{
				// Example: desired 40000 and noise 50 give 40000 / 500 · 1.5 = 120, capped to 100.
				var nextTimeMultiplier = Math.Min(Desired_Peak_Height / (spectrumNoise * Is_PeakHeight_Above_Noise_Factor) * 1.5f, 100f); // at max increase 100 times of the current exposure time

				if (nextTimeMultiplier < 1)
				{
					throw new SpectrumEvaluationException(spectrum_and_time.Spectrum, spectrum_and_time.IntegrationTime, String.Format("Spectrum Noise too high: {0}, IntegrationTime {1}[s]", spectrumNoise, spectrum_and_time.IntegrationTime.TotalSeconds));
				}
				return OptimizeIntegrationTimeForSpectrum.ProposeNewIntegrationTime_Or_MaximumIntegrationTime(spectrum_and_time.IntegrationTime, nextTimeMultiplier, IntegrationTimeOptimizerCriterium.noAdequatePeakToOptimizeFound, Maximum_IntegrationTime);
			}

			if (spectrumpeakAndIndex.Value < Desired_Peak_Height * 0.8)
			{
				// Example: a 10000-count peak with desired 40000 gives multiplier 4.
				var nextTimeMultiplier = Desired_Peak_Height / spectrumpeakAndIndex.Value;
				if (nextTimeMultiplier < 1)
				{
					throw new Exception("Das macht keinen Sinn.");
				}
				return OptimizeIntegrationTimeForSpectrum.ProposeNewIntegrationTime_Or_MaximumIntegrationTime(spectrum_and_time.IntegrationTime, nextTimeMultiplier, IntegrationTimeOptimizerCriterium.PeakHeightTooLow, Maximum_IntegrationTime);
			}

			if (spectrumpeakAndIndex.Value >= (0.8 * Desired_Peak_Height) &&
				spectrumpeakAndIndex.Value <= this.MaximumAcceptablePeakHeight)
			{
				return new IntegrationTimeOptimizerResult(spectrum_and_time.IntegrationTime, IntegrationTimeOptimizerCriterium.OptimalIntegrationTimeFound);
			}

			// Only peaks above 1.2 times the desired height reach this branch, since the band
			// check above includes its upper end.
			if (spectrumpeakAndIndex.Value > MaximumAcceptablePeakHeight)
			{
				if (spectrum_and_time.IntegrationTime.TotalMilliseconds <= 1)
				{
					throw new SpectrumEvaluationException(spectrum_and_time.Spectrum, spectrum_and_time.IntegrationTime, String.Format("Spectrum Intensity too high: {0} at lowest IntegrationTime {1}[s]", spectrumpeakAndIndex.Value, spectrum_and_time.IntegrationTime.TotalSeconds));
				}
				else
				{
					return new IntegrationTimeOptimizerResult(TimeSpan.FromSeconds(spectrum_and_time.IntegrationTime.TotalSeconds / 2), IntegrationTimeOptimizerCriterium.PeakHeightTooHigh);
				}
			}

			throw new NotImplementedException("OptimizeIntegrationTimeForAbsoluteMaximumPeakHeight - Unerwarteter Zustand");
		}
	}

    /// <summary>
    /// Carries the next time to try and the criterium behind it; the loop reads the criterium to
    /// decide whether to stop, continue, or fail at the maximum.
    /// </summary>
    public struct IntegrationTimeOptimizerResult
    {
	    public readonly TimeSpan OptimizedIntegrationTime;
	    public readonly IntegrationTimeOptimizerCriterium criterium;

	    public IntegrationTimeOptimizerResult(TimeSpan proposedTime, IntegrationTimeOptimizerCriterium exitCriterium)
	    {
		    OptimizedIntegrationTime = proposedTime;
		    this.criterium = exitCriterium;
	    }

	    /// <summary>
	    /// Only OptimalIntegrationTimeFound counts as optimal; every other criterium keeps the loop
	    /// running or ends it with an exception.
	    /// </summary>
	    public bool IsOptimizedTimeOptimal
	    {
		    get
		    {
			    return criterium == IntegrationTimeOptimizerCriterium.OptimalIntegrationTimeFound;
		    }
	    }
    }

	/// <summary>
	/// Represents an ISpectrumAccumulationStrategy which averages spectra given to AccumulateSpectrum
	/// </summary>
	public sealed class AccumulateAndNormalizeSpectra : ISpectrumAccumulationStrategy
    {
        /// <summary>
        /// Delegates to SpectrumEvaluationFunctions.AccumulateSpectra with its flag set to true and
        /// materialises the result as an array.
        /// </summary>
        public float[] AccumulateSpectrum(List<float[]> singleSpectra)
        {
            return SpectrumEvaluationFunctions.AccumulateSpectra(singleSpectra, true).ToArray();
        }
    }
}
