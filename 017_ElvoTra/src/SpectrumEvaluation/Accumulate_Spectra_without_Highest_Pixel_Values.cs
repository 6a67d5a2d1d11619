using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.SpectrumEvaluation
{
    /// <summary>
    /// Averages all spectra per pixel while removing the highest pixel values.
    /// </summary>
    public sealed class Accumulate_Spectra_without_Highest_Pixel_Values : ISpectrumAccumulationStrategy
    {
        /// <summary>
        /// Fraction of the values per pixel that are dropped from the top before averaging.
        /// </summary>
        private readonly double spectraToRemoveQuotient;

        /// <param name="toRemoveQuotient">Fraction of the highest values to remove per pixel (at least one value is removed). A higher value removes more values. If it has no value, 0.125 is used.</param>
        public Accumulate_Spectra_without_Highest_Pixel_Values(double? toRemoveQuotient = null)
        {
            if (toRemoveQuotient == null)
            {
                // Default fraction 1/8: with 16 spectra, 2 values per pixel are dropped.
                spectraToRemoveQuotient = 1.0/8;
            }
            else
            {
                spectraToRemoveQuotient = toRemoveQuotient.Value;
            }
        }

        public float[] AccumulateSpectrum(List<float[]> singleSpectra)
        {
            // Fewer than two spectra would leave no value to average once at least one is removed.
            if (singleSpectra.Count < 2)
            {
                throw new ArgumentException(String.Format("At least 2 spectra must be provided (got {0} spectra)", singleSpectra.Count));
            }
            if (singleSpectra.Any(spectrum => (!(spectrum.Length == singleSpectra.First().Length))))
            {
                throw new ArgumentException("All spectra must have same length");
            }


            // The count is truncated and then raised to at least 1: 5 spectra at 0.125 gives
            // 0.625, so 1 value is removed and 4 are kept. A quotient of 1 or more leaves no value
            // to keep, and Average then throws on the empty sequence.
            var spectraToRemove = Math.Max(1,(int)(singleSpectra.Count * spectraToRemoveQuotient));
            var valuesToKeepPerPixel = singleSpectra.Count - spectraToRemove;



            var resultSpectrum =
                Enumerable.Range(0, singleSpectra.First().Length) //for every pixel
                    .Select(pixelIndex => GetPixelValuesOfPixel(singleSpectra, pixelIndex))
                    .Select(pixelValues => GetAveragePixelValue_WithValuesToKeep(pixelValues, valuesToKeepPerPixel)).ToArray();

            return resultSpectrum;
        }


        private float GetAveragePixelValue_WithValuesToKeep(IEnumerable<float> inputPixels, int valuesToAverage)
        {
            // Ascending order followed by Take keeps the lowest values, so the dropped ones are
            // always the highest.
            return inputPixels.OrderBy(x => x).Take(valuesToAverage).Average();
        }

        private IEnumerable<float> GetPixelValuesOfPixel(IEnumerable<float[]> inputSpectra, int pixelIndex)
        {
            return inputSpectra.Select(spectrum => spectrum.ElementAt(pixelIndex));
        }
    }
}
