/*
 * Computes two averaged signal values for one spectrum given in wavenumbers, reading all ranges,
 * thresholds and factors from the static VM. The steps run in this order: an oversaturation check
 * on its own range, cropping to the signal range, a rolling-circle baseline, a per-point noise
 * estimate and a signal offset, then one pass over the cropped points. When a CalculatorVM is
 * passed, intermediate curves are written to its graphs for the preview; the batch path passes
 * none. Range and saturation failures are raised as SpectrumCalculationException subtypes.
 */
using System;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ParticleManager;

namespace ElvoTra.ParticleScout.ParticleManager.SpectrumPropertyCalculator
{
    partial class Calculator
    {
        #region Calculate Signals

        /// <summary>
        /// aVM only receives graph output. Settings always come from the static VM, so preview and
        /// batch use the same parameters.
        /// </summary>
        private static SpectrumSignal calculateSpectrumSignal(SpectrumAndXData aSpectrum, CalculatorVM aVM = null)
        {
            // Runs first, so an oversaturated spectrum is reported as such even when the signal
            // range would also fail.
            throwIfOversaturated(aSpectrum);

            // Only the cropped points take part in the baseline, noise and sums below. A null
            // result means no data point lies inside the signal range.
            var spectrum = cropSpectrumByRange(aSpectrum.XData, aSpectrum.YData, VM.SignalRangeWavenumbers.GetRange());
            if (spectrum == null)
            {
                throw new RangeNotValidException("Spectrum is not in Range for Signal determination");
            }

            // Supplies the x spacing in the middle of the cropped data, which the rolling-circle
            // call receives together with the shape size in wavenumbers.
            double diffInArrayMiddle = getDifferenceInArrayMiddle(spectrum.XData);
            var rollingCircleOffset = RollingCircleSubtraction.CalculateOffsetByWavenumberRadius(spectrum.YData, VM.ShapeSizeWavenumbers.Value, diffInArrayMiddle, false);
            if (aVM != null)
            {
                aVM.GraphRollingCircleOffset.Spectrum = new SpectrumWithCaption(rollingCircleOffset, spectrum.XData);
            }
            // The result is indexed per point in the loop below, alongside YData and the baseline.
            var noise = FastMedian.CalculateNoise(spectrum.YData, null, 40, 5, true);

            double ramanSignal = 0;
            double fluorescenceSignal = 0;

            // Computed from the full, uncropped spectrum: the minimum option takes the lowest
            // value of the whole spectrum, and the range-average option crops its own range.
            double signalOffset = getSignalOffset(aSpectrum, VM.GetOffsetOptions());
            if (aVM != null)
            {
                var offsetArray = spectrum.XData.Select(x => (float)signalOffset).ToArray();
                aVM.GraphSignalOffset.Spectrum = new SpectrumWithCaption(offsetArray, spectrum.XData);
            }

            var ramanSignalArray = new float[spectrum.Size];
            for (int i = 0; i < spectrum.Size; i++)
            {
                // Every point adds its baseline height above the offset, whatever the noise.
                ramanSignal += rollingCircleOffset[i] - signalOffset;

                var noiseThresh = VM.NoiseFactor.Value * noise[i];
                // A point counts only when it exceeds the baseline by more than NoiseFactor times
                // its noise. Example: baseline 100, noise 4 and factor 3 need y above 112; y = 120
                // adds 20.
                if (spectrum.YData[i] > rollingCircleOffset[i] + noiseThresh)
                {
                    fluorescenceSignal += spectrum.YData[i] - rollingCircleOffset[i];
                    ramanSignalArray[i] = spectrum.YData[i];
                }
                else
                {
                    ramanSignalArray[i] = rollingCircleOffset[i];
                }
            }

            if (aVM != null)
            {
                aVM.GraphRamanSignal.Spectrum = new SpectrumWithCaption(ramanSignalArray, spectrum.XData);
            }
            // Dividing by the cropped point count turns both sums into per-point averages. The
            // crop guarantees at least one point.
            ramanSignal /= spectrum.Size;
            fluorescenceSignal /= spectrum.Size;

            return new SpectrumSignal(fluorescenceSignal, ramanSignal);
        }

        /// <summary>
        /// Throws RangeNotValidException when the oversaturation range has no data points.
        /// Otherwise it throws OversaturatedException when any point is strictly above the
        /// threshold.
        /// </summary>
        private static void throwIfOversaturated(SpectrumAndXData aSpectrum)
        {
            var spectrumForOversaturation = cropSpectrumByRange(aSpectrum.XData, aSpectrum.YData, VM.OversaturationRangeWavenumbers.GetRange());
            if (spectrumForOversaturation == null)
            {
                throw new RangeNotValidException("Spectrum is out of Range for Oversaturation");
            }
            else if (spectrumForOversaturation.YData.Any(x => x > VM.OversaturationThreshold.Value))
            {
                throw new OversaturatedException();
            }
        }

        /// <summary>
        /// Example: length 4 uses indices 2 and 3. Lengths 1 and 2 both clamp to the same index and
        /// return 0, and an empty array throws.
        /// </summary>
        private static double getDifferenceInArrayMiddle(double[] aXDataWavenumbers)
        {
            int rcRangeMidIndex = aXDataWavenumbers.Length / 2;
            int rcRangeMidIndexPlusOne = Math.Min(aXDataWavenumbers.Length - 1, aXDataWavenumbers.Length / 2 + 1);
            if (rcRangeMidIndex < 0 || rcRangeMidIndexPlusOne < 0 || rcRangeMidIndex >= aXDataWavenumbers.Length || rcRangeMidIndexPlusOne >= aXDataWavenumbers.Length)
            {
                throw new ArgumentException("Array too small");
            }
            return aXDataWavenumbers[rcRangeMidIndexPlusOne] - aXDataWavenumbers[rcRangeMidIndex];
        }

        /// <summary>
        /// Only the three option types are handled. Any other type throws a plain Exception, which
        /// the preview's SpectrumCalculationException handler does not catch.
        /// </summary>
        private static double getSignalOffset(SpectrumAndXData aSpectrum, SignalOffsetOptions aOptions)
        {
            if (aOptions is SignalOffsetOptionsMinimum)
            {
                return aSpectrum.YData.Min();
            }
            else if (aOptions is SignalOffsetOptionsRangeAverage rav)
            {
                var spectrumForSignalOffset = cropSpectrumByRange(aSpectrum.XData, aSpectrum.YData, rav.Range);
                if (spectrumForSignalOffset == null)
                {
                    throw new RangeNotValidException("Spectrum is out of Range for Signal Offset Calculation");
                }
                return spectrumForSignalOffset.YData.Average();
            }
            else if (aOptions is SignalOffsetOptionsUserDefinedValue uz)
            {
                return uz.OffsetValue;
            }
            throw new Exception("Not Implemented");
        }

        /// <summary>
        /// Returns null when the range misses the data span or contains no point, and aXData must
        /// be non-empty. The loop copies the first run of in-range points and stops at the first
        /// point outside it; for monotonic x this run holds every counted point.
        /// </summary>
        private static SpectrumAndXData cropSpectrumByRange(double[] aXData, float[] aYData, DoubleRange aXRangeToUse)
        {
            if (!new DoubleRange(aXData[0], aXData[aXData.Length - 1]).Overlaps(aXRangeToUse))
            {
                return null;
            }

            var count = aXData.Count(x => aXRangeToUse.IsValueInRange(x));
            if (count == 0)
            {
                return null;
            }

            var newYData = new float[count];
            var newXData = new double[count];

            int current = 0;
            for (int i = 0; i < aXData.Length; i++)
            {
                if (aXRangeToUse.IsValueInRange(aXData[i]))
                {
                    newYData[current] = aYData[i];
                    newXData[current] = aXData[i];
                    current++;
                }
                else if (current > 0)
                {
                    break;
                }
            }
            return new SpectrumAndXData(newXData, newYData);
        }
        #endregion
    }
}
