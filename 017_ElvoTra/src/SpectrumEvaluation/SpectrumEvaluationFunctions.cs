/*
 * Locates and measures the strongest peak in a spectrum. CalculatePeak removes a rolling-circle
 * background and builds a noise spectrum from the result. The supplied noise calculator turns that
 * noise into a threshold, and the maximum is taken inside the search range. The half-maximum width
 * around that maximum sets an evaluation window. Inside it the code finds a sub-pixel position
 * from a derivative zero crossing, and a center of mass, width and area from statistical moments.
 * Failures surface as SpectrumEvaluationException, which EvaluateCalibrationSpectrumWithinRange
 * rethrows with the input spectrum and its integration time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics.Statistics;

using ElvoTra.Base;

using static ElvoTra.Base.MathDerivationHelper;
using System.Numerics;

namespace ElvoTra.SpectrumEvaluation
{
    public static class SpectrumEvaluationFunctions
    {
        #region Spectrum processing
        /// <summary>
        /// Adds the spectra element-wise, and when normalize is set divides by their count. For
        /// example, [1,2] and [3,4] give [4,6], or [2,3] when normalized. An empty outer sequence
        /// also fails the length check, because zero distinct lengths is not one, so it throws
        /// ArgumentException.
        /// </summary>
        public static IEnumerable<float> AccumulateSpectra(IEnumerable<IEnumerable<float>> spectra, bool normalize)
        {
            if (spectra.Select(spectrum => spectrum.Count()).Distinct().Count() != 1)
            {
                throw new ArgumentException("all spectra must have the same length");
            }

            Func<float, float> scale = (x => x);
            if (normalize)
            {
                var SpectraCount = spectra.Count();
                scale = (x => x / SpectraCount);
            }

            // Aggregate pairs the spectra with Zip. The equal-length check above is what keeps Zip
            // from silently truncating to the shortest spectrum.
            return spectra.Aggregate(
                    (spectrum_a, spectrum_b) =>
                        spectrum_a.Zip(spectrum_b, (a, b) => a + b)
                ).Select(scale).ToList();
        }
        public static IEnumerable<float> GetSpectrumNoise(IEnumerable<float> aSpectrum)
        {
            // The numeric arguments are passed straight to FastMedian.CalculateNoise. The result
            // is a per-element noise spectrum that the local noise calculators reduce to one
            // value.
            return FastMedian.CalculateNoise(aSpectrum.ToArray(), null, 32, 5, true);
        }

        /// <summary>
        /// Splits the spectrum into a background-free part and the removed background, each with
        /// the input's length.
        /// </summary>
        public static SpectrumRollingCircleBackgroundSubtractionResult SubtractSpectrumBackground(this System.Collections.Generic.IEnumerable<float> aSpectrum)
        {
            float[] inputData = aSpectrum.ToArray();
            float[] aBackgroundFreeOutput = new float[inputData.Length];
            float[] aBackgroundOutput = new float[inputData.Length];

            var rollingCircleImplementation = new RollingCircleSubtraction(inputData.Length, 200, false, true, 0.01f);

            rollingCircleImplementation.DoFilter(inputData, aBackgroundFreeOutput, aBackgroundOutput);

            return new SpectrumRollingCircleBackgroundSubtractionResult(aBackgroundFreeOutput, aBackgroundOutput);
        }

        /// <summary>
        /// Wraps CalculatePeak so that every SpectrumEvaluationException carries the original input
        /// spectrum and its real integration time. The inner helpers throw with TimeSpan.Zero or
        /// with the background-free data. Other exception types are not caught and propagate
        /// unchanged.
        /// </summary>
        public static SpectrumPeakEvaluationResult EvaluateCalibrationSpectrumWithinRange(this SpectrumWithIntegrationTime SpectrumAndTime, DoubleRange range, double maximumAllowedPeakHeight, LocalNoiseCalculator localNoiseCalculator)
        {
            SpectrumPeakEvaluationResult evaluatedPeak;

            try
            {
                evaluatedPeak = CalculatePeak(SpectrumAndTime.Spectrum, range, localNoiseCalculator);
            }
            catch (SpectrumEvaluationException ex)
            {
                throw new SpectrumEvaluationException(SpectrumAndTime.Spectrum, SpectrumAndTime.IntegrationTime, ex.Message);
            }

            // The height limit is checked against the background-free maximum found inside the
            // evaluation window, not against the raw input.
            if (evaluatedPeak.MaxValueOfSpectrum.Value > maximumAllowedPeakHeight)
            {
                throw new SpectrumEvaluationException(
                    SpectrumAndTime.Spectrum,
                    SpectrumAndTime.IntegrationTime,
                    $"Detected Peak-Height ({evaluatedPeak.MaxValueOfSpectrum.Value}) is higher than allowed ({maximumAllowedPeakHeight})");
            }

            return evaluatedPeak;
        }

        /// <summary>
        /// The order of steps is required. Noise and the maximum are both taken from the
        /// background-free spectrum, and the threshold from the noise gates the window search that
        /// follows.
        /// </summary>
        public static SpectrumPeakEvaluationResult CalculatePeak(IEnumerable<float> aSpectrum, DoubleRange range, LocalNoiseCalculator localNoiseCalculator)
        {
            SpectrumRollingCircleBackgroundSubtractionResult spectrumBackgroundCounts = SubtractSpectrumBackground(aSpectrum);

            var noise = GetSpectrumNoise(spectrumBackgroundCounts.SpectrumWithoutBackground);

            float peakNoiseThreshold = localNoiseCalculator.Invoke(noise, range);

            var spectrumMax = spectrumBackgroundCounts.SpectrumWithoutBackground.MaxWithIndexInRage<float>(range);

            var evaluationRange = FindSpectrumEvaluationRangeByEstimatedPeakWidth(
                spectrumBackgroundCounts.SpectrumWithoutBackground,
                peakNoiseThreshold,
                spectrumMax);

            return EvaluateHighestPeak_StatisticMoments(spectrumBackgroundCounts.SpectrumWithoutBackground, evaluationRange);
        }

        /// <summary>
        /// Matches the noise-calculator signature but ignores the range, returning the median of
        /// the whole noise spectrum.
        /// </summary>
        public static float LocalNoiseCalculator_MedianNoiseOverCompleteSpectrum(IEnumerable<float> aNoiseSpectrum, DoubleRange ignored)
        {
            return Statistics.Median(aNoiseSpectrum);
        }

        public static float LocalNoiseCalculator_MedianNoiseInRange(IEnumerable<float> aNoiseSpectrum, DoubleRange range)
        {
            // Skip Min and Take Diff+1 elements, so Min 10 with Diff 5 covers indices 10 through
            // 15 inclusive.
            return Statistics.Median(aNoiseSpectrum.Skip((int)range.Min).Take((int)range.Diff + 1));
        }
        #endregion

        #region Extension Methods
        /// <summary>
        /// Returns the minimum with the index of its first occurrence when values tie. An empty
        /// input throws from Min.
        /// </summary>
        public static ValueWithIndex<T> MinWithIndex<T>(this IEnumerable<T> values) where T: struct
        {
            var v = values.ToList();
            var minimum = v.Min();

            return new ValueWithIndex<T>(
                v.FindIndex(val => val.Equals(minimum)),
                minimum
                );
        }
        /// <summary>
        /// Returns the maximum with the index of its first occurrence when values tie. An empty
        /// input throws from Max.
        /// </summary>
        public static ValueWithIndex<T> MaxWithIndex<T>(this IEnumerable<T> values) where T : struct
        {
            var v = values.ToList();
            var maximum = v.Max();

            return new ValueWithIndex<T>(
                v.FindIndex(val => val.Equals(maximum)),
                maximum
                );
        }

        /// <summary>
        /// Searches only the inclusive range, then adds Min back so the index refers to the full
        /// sequence. For example, Min 100 with the local maximum at slice position 3 gives index
        /// 103.
        /// </summary>
        public static ValueWithIndex<T> MaxWithIndexInRage<T>(this IEnumerable<T> values, DoubleRange searchRange) where T : struct
        {
            var v = values.Skip((int)searchRange.Min).Take((int)searchRange.Diff + 1).ToList();
            var maximum = v.Max();

            return new ValueWithIndex<T>(
                v.FindIndex(val => val.Equals(maximum)) + (int)searchRange.Min,
                maximum
                );
        }
        #endregion

        #region Interpolation


        /// <summary>
        /// Builds a window around the maximum that spans aPeakWidthMultiplier half-maximum widths.
        /// For example, width 4.2 with the default multiplier 3 gives ceil(6.3) = 7 on each side,
        /// so a maximum at 50 yields the window 43 to 57.
        /// </summary>
        public static DoubleRange FindSpectrumEvaluationRangeByEstimatedPeakWidth(IEnumerable<float> aBackgroundFreeData,
                                                                                  float aNoiseThresholdLevel,
                                                                                  ValueWithIndex<float> aSpectrumMaximum,
                                                                                  float aPeakWidthMultiplier = 3)
        {
            var spektrum = aBackgroundFreeData.ToArray();
            // The maximum must reach eight times the supplied noise threshold. Below that the peak
            // counts as noise and evaluation stops with a SpectrumEvaluationException.
            float peakNoiseLevel = 8 * aNoiseThresholdLevel;

            if (aSpectrumMaximum.Index < 0 || aSpectrumMaximum.Index > spektrum.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (aSpectrumMaximum.Value < peakNoiseLevel)
            {
                throw new SpectrumEvaluationException(aBackgroundFreeData, TimeSpan.Zero,
                    FormattableString.Invariant($"Spectrum Maximum ({aSpectrumMaximum.Value} @index {aSpectrumMaximum.Index}) is less than the Peak Noise Level {peakNoiseLevel}"));
            }

            float peakWidthAtHalfMax = EstimatePeakWidth_InPixel_AtHalfMaximum(spektrum, aSpectrumMaximum);

            int idx_start = (int)(aSpectrumMaximum.Index - Math.Ceiling(peakWidthAtHalfMax * aPeakWidthMultiplier / 2f));
            int idx_end = (int)(aSpectrumMaximum.Index + Math.Ceiling(peakWidthAtHalfMax * aPeakWidthMultiplier / 2f));

            // Windows that would extend past the data are rejected rather than clipped.
            if (idx_start < 0 || idx_end > spektrum.Length)
            {
                throw new SpectrumEvaluationException(spektrum, TimeSpan.Zero,
                    $"Evaluation Range ({idx_start}, {idx_end}) exceeds Array bounds");
            }

            return new DoubleRange(idx_start, idx_end);
        }

        /// <summary>
        /// Walks outward from the maximum on both sides to where the data crosses half the peak
        /// value. It interpolates each crossing to sub-pixel precision and returns their distance.
        /// Any failure, such as no crossing before the array edge, is rewrapped as
        /// SpectrumEvaluationException.
        /// </summary>
        private static float EstimatePeakWidth_InPixel_AtHalfMaximum(float[] aSpectrum, ValueWithIndex<float> PeakMaximum)
        {
            try
            {
                float halfMaxValue = PeakMaximum.Value / 2f;
                var lowerNeighbours = FindNeighboursAroundValue<float>(aSpectrum, halfMaxValue, PeakMaximum.Index, WalkingDirection.Negative);
                var higherNeighbours = FindNeighboursAroundValue<float>(aSpectrum, halfMaxValue, PeakMaximum.Index, WalkingDirection.Positive);

                float LowerHalfIntensityIndex = GetSubPixelValueCrossingIndex(lowerNeighbours, halfMaxValue);
                float HigherHalfIntensityIndex = GetSubPixelValueCrossingIndex(higherNeighbours, halfMaxValue);

                return HigherHalfIntensityIndex - LowerHalfIntensityIndex;
            }
            catch (Exception e)
            {
                throw new SpectrumEvaluationException(aSpectrum, TimeSpan.Zero, $"Breite des Peaks um {PeakMaximum.Index} kann nicht geschätzt werden: {e}");
            }
        }


        /// <summary>
        /// Step direction for FindNeighboursAroundValue: Negative moves toward index 0, Positive
        /// toward the end.
        /// </summary>
        private enum WalkingDirection
        {
            Negative,
            Positive,
        }

        /// <summary>
        /// Steps from startIndex one element at a time until the data crosses Value. It returns the
        /// last element before the crossing and the first one after it, which are always adjacent.
        /// It throws a plain Exception if the array edge is reached first.
        /// </summary>
        private static NeighboursAroundValueWithIndex<T> FindNeighboursAroundValue<T>(IEnumerable<T> data, T Value, int startIndex, WalkingDirection direction) where T : struct, IComparable
        {
            var dataArray = data.ToArray();
            int indexers = (direction == WalkingDirection.Positive) ? 1 : -1;
            Predicate<int> isValidIndex = (i => i >= 0 && i < dataArray.Length);

            if (!isValidIndex(startIndex))
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            }

            // A start at index 0 cannot step in the negative direction, so that combination is
            // refused up front.
            if (((startIndex == 0) && (direction == WalkingDirection.Negative)) ||
                ((startIndex == dataArray.Length) && (direction == WalkingDirection.Positive)))
            {
                throw new ArgumentException("startIndex & direction nicht sinnvoll");
            }

            var previousValue = new ValueWithIndex<T>(startIndex, dataArray[startIndex]);

            Predicate<T> continuationCriteria;
            // The stop test depends on which side of Value the start lies. Starting above, the
            // walk stops at the first element at or below Value; otherwise it stops at the first
            // element above Value.
            if (previousValue.Value.CompareTo(Value) > 0)
            {           // Start lies above the value -> crossing must be found downward
                continuationCriteria = (val => val.CompareTo(Value) <= 0);
            }
            else
            {           // Start lies at or below the value -> crossing must be found upward
                continuationCriteria = (val => val.CompareTo(Value) > 0);
            }

            for (int actIndex = startIndex + indexers; isValidIndex(actIndex); actIndex += indexers)
            {
                var actVal = new ValueWithIndex<T>(actIndex, dataArray[actIndex]);

                if (continuationCriteria(actVal.Value))
                {
                    return new NeighboursAroundValueWithIndex<T>(previousValue, actVal);
                }
                else
                {
                    previousValue = actVal;
                }
            }

            throw new Exception( string.Format("Keinen {0}-Durchgang von {1} in Richtung {2} gefunden", Value, startIndex, direction));
        }

        /// <summary>
        /// Linear interpolation between two adjacent samples. For example, lower (index 10, value
        /// 2) and higher (index 11, value 6) with Value 5 give 10 + (1/4)*3 = 10.75. If the higher
        /// value sits at the smaller index, diffIndex is -1: (11, 2) and (10, 6) give 10.25.
        /// </summary>
        private static float GetSubPixelValueCrossingIndex(NeighboursAroundValueWithIndex<float> neighbours, float Value)
        {
            var diffToNullIndex = neighbours.HigherValue.Value - neighbours.LowerValue.Value;
            var diffIndex = (float)(neighbours.HigherValue.Index - neighbours.LowerValue.Index);

            // Two samples with almost equal values give no usable slope, so the division is
            // refused.
            if (Math.Abs(diffToNullIndex) < 1e-30)
            {
                throw new ArgumentOutOfRangeException("Wert-Differenz zu gering");
            }

            return (float)(neighbours.LowerValue.Index + (diffIndex / diffToNullIndex) * (Value - neighbours.LowerValue.Value));
        }


        /// <summary>
        /// A null range evaluates the whole spectrum; otherwise only the inclusive slice is used.
        /// The maximum, center of mass and width are computed in slice coordinates. The maximum and
        /// center of mass are shifted back by the slice start before returning.
        /// </summary>
        public static SpectrumPeakEvaluationResult EvaluateHighestPeak_StatisticMoments(IEnumerable<float> aSpectrumWithoutBackground, DoubleRange evaluateAtInclusive_OrNull)
        {
            float totalIntensity = 0;
            float firstMoment = 0;

            int evaluatableRangeMin;
            float[] evaluatableSpectrumRange;
            if (evaluateAtInclusive_OrNull == null)
            {
                evaluatableRangeMin = 0;
                evaluatableSpectrumRange = aSpectrumWithoutBackground.ToArray();
            }
            else
            {
                evaluatableRangeMin = (int)evaluateAtInclusive_OrNull.Min;
                evaluatableSpectrumRange = aSpectrumWithoutBackground.Skip((int)evaluateAtInclusive_OrNull.Min).Take((int)evaluateAtInclusive_OrNull.Diff + 1).ToArray();
            }

            var spectrumMaximum = evaluatableSpectrumRange.MaxWithIndex();

            var spectrumMaximumWithOffset = new ValueWithIndex<float>(
                spectrumMaximum.Index + evaluatableRangeMin,
                spectrumMaximum.Value);

            // The derivative search runs on the full spectrum, so it needs the maximum's
            // full-spectrum index rather than the slice index.
            float SubPixelPeakPosition = GetPeakPosition_ByDerivativeAroundPeakMaximum(aSpectrumWithoutBackground, spectrumMaximumWithOffset);

            // This step needs the slice and the slice-local maximum. Only the contiguous positive
            // run around the peak contributes to the moments below.
            var localPositiveInterestRange = GetOnlyPositiveValuesOfSpectrumAroundPeak(evaluatableSpectrumRange, spectrumMaximum);

            totalIntensity = localPositiveInterestRange.Sum();

            if (totalIntensity < 1e-30)
            {
                throw new SpectrumEvaluationException(aSpectrumWithoutBackground, TimeSpan.Zero, "Moment 0 of Spectrum is too small");
            }

            // The first moment divided by the total intensity is the intensity-weighted mean index
            // within the slice.
            firstMoment = localPositiveInterestRange.Select((float val, int i) => val * i).Sum();

            float CenterOfMass = firstMoment / totalIntensity;

            double peakSigma_sqr = localPositiveInterestRange.Select((float val, int i) => val * (i - CenterOfMass) * (i - CenterOfMass)).Sum() / totalIntensity;

            // sqrt(8 ln 2), about 2.355, converts a Gaussian standard deviation into full width at
            // half maximum. For example, sigma 2 gives about 4.71. Widths below one pixel are
            // raised to 1.
            float peakWidth = (float)(Math.Sqrt(peakSigma_sqr) * Math.Sqrt(8 * Math.Log(2)));
            if (peakWidth < 1)
            {
                peakWidth = 1;
            }

            return new SpectrumPeakEvaluationResult(spectrumMaximumWithOffset, SubPixelPeakPosition, CenterOfMass + evaluatableRangeMin, peakWidth, totalIntensity);
        }

        //aSpectrumArray: background corrected spectrum
        //aMaximum: peak value and index
        public static float[] GetOnlyPositiveValuesOfSpectrumAroundPeak(float[] aSpectrumArray, ValueWithIndex<float> aMaximum)
        {
            // Extends left from the maximum while the neighbouring value stays strictly positive.
            // The maximum itself is kept even if it is not positive.
            int smallestIndexWhereValuesLargerZero = aMaximum.Index;
            while (smallestIndexWhereValuesLargerZero > 0 && aSpectrumArray[smallestIndexWhereValuesLargerZero - 1] > 0)
            {
                smallestIndexWhereValuesLargerZero -= 1;
            }

            int largestIndexWhereValuesLargerZero = aMaximum.Index;
            while (largestIndexWhereValuesLargerZero + 1 < aSpectrumArray.Length && aSpectrumArray[largestIndexWhereValuesLargerZero + 1] > 0)
            {
                largestIndexWhereValuesLargerZero += 1;
            }

            Func<int, bool> isPositiveValueIndex = ((int idx) => idx >= smallestIndexWhereValuesLargerZero && idx <= largestIndexWhereValuesLargerZero);

            // The output keeps the input length, so indices still match the slice. For example,
            // [-1,2,5,3,-2,4] with the maximum at 2 gives [0,2,5,3,0,0]; the separate positive 4
            // is dropped.
            return aSpectrumArray.Select((val, idx) => isPositiveValueIndex(idx) ? val : 0).ToArray();
        }

        /// <summary>
        /// The sign of the derivative at the maximum chooses the walking direction toward its zero
        /// crossing. The interpolated crossing index is returned as the sub-pixel peak position.
        /// </summary>
        public static float GetPeakPosition_ByDerivativeAroundPeakMaximum(IEnumerable<float> aSpectrumWithoutBackground, ValueWithIndex<float> PeakMaximum)
        {
            var diffVal = aSpectrumWithoutBackground.ToArray().DerivatePlusMinus2();
            WalkingDirection walkingDirection = (diffVal[PeakMaximum.Index] > 0) ? WalkingDirection.Positive : WalkingDirection.Negative;
            NeighboursAroundValueWithIndex<float> neighbours = FindNeighboursAroundValue(diffVal, 0, PeakMaximum.Index, walkingDirection);

            return (GetSubPixelValueCrossingIndex(neighbours, 0));
        }
        #endregion

        #region Helpers
        public static IEnumerable<T> GetEvaluatableRange<T>(this IEnumerable<T> values, DoubleRange evaluatableRange_Inclusive)
        {
            // Uses the same inclusive Skip/Take convention as the other range helpers, and
            // materializes the result into a list.
            return values.Skip((int)evaluatableRange_Inclusive.Min).Take((int)evaluatableRange_Inclusive.Diff + 1).ToList();
        }
        #endregion
    }

    /// <summary>
    /// Reference type holding a value and its index. Whether the index is slice-local or
    /// full-spectrum depends on the method that produced it.
    /// </summary>
    public class ValueWithIndex<T> where T : struct
    {
        public readonly int Index;
        public readonly T Value;

        public ValueWithIndex(int index, T value)
        {
            this.Index = index;
            this.Value = value;
        }
    }


    /// <summary>
    /// Holds read-only copies of both outputs of the background subtraction. The two lists have the
    /// same length.
    /// </summary>
    public class SpectrumRollingCircleBackgroundSubtractionResult
    {
        public readonly IReadOnlyList<float> SpectrumWithoutBackground;
        public readonly IReadOnlyList<float> SubtractedBackground;

        public SpectrumRollingCircleBackgroundSubtractionResult(IEnumerable<float> spectrumWithoutBackground, IEnumerable<float> background)
        {
            SpectrumWithoutBackground = spectrumWithoutBackground.ToList().AsReadOnly();
            SubtractedBackground = background.ToList().AsReadOnly();
        }
    }

    /// <summary>
    /// Two samples that straddle a crossing, ordered by value so interpolation can use LowerValue
    /// as its base. On equal values the smaller index becomes LowerValue.
    /// </summary>
    public class NeighboursAroundValueWithIndex<T> where T : struct, IComparable
    {
        public readonly ValueWithIndex<T> HigherValue;
        public readonly ValueWithIndex<T> LowerValue;

        public NeighboursAroundValueWithIndex(ValueWithIndex<T> one, ValueWithIndex<T> two)
        {
            switch (one.Value.CompareTo(two.Value))
            {
                case -1:
                    this.LowerValue = one;
                    this.HigherValue = two;
                    break;
                case 0:
                    this.LowerValue = (one.Index < two.Index) ? one : two;
                    this.HigherValue = (one.Index > two.Index) ? one : two;
                    break;
                case 1:
                    this.HigherValue = one;
                    this.LowerValue = two;
                    break;
            }

            // The pair must be adjacent: interpolation assumes an index step of exactly one.
            ThrowIfValidationFails(this);
        }

        private static void ThrowIfValidationFails(NeighboursAroundValueWithIndex<T> aInstance)
        {
            if (Math.Abs(aInstance.LowerValue.Index - aInstance.HigherValue.Index) != 1)
            {
                throw new Exception("must be direct neighbours");
            }
        }
    }

    /// <summary>
    /// Holds the peak evaluation results. MaxValueOfSpectrum and CenterOfMass use full-spectrum
    /// indices. PeakArea is the sum over the positive run around the peak.
    /// </summary>
    public class SpectrumPeakEvaluationResult
    {
        public readonly ValueWithIndex<float> MaxValueOfSpectrum;
        public readonly float SubPixelPeakPosition;
        public readonly float CenterOfMass;
        public readonly float SubPixelPeakWidth;
        public readonly float PeakArea;

        public SpectrumPeakEvaluationResult(ValueWithIndex<float> spectrumMax, float subpixelPeakPos, float centerOfMass, float peakWidth, float peakArea)
        {
            this.MaxValueOfSpectrum = spectrumMax;
            this.SubPixelPeakPosition = subpixelPeakPos;
            this.CenterOfMass = centerOfMass;
            this.SubPixelPeakWidth = peakWidth;
            this.PeakArea = peakArea;
        }
    }
}
