/*
 * Builds a stack of progressively smoothed copies of a one-dimensional signal, all at the original
 * length. Callers obtain the counts and filters from the two Initialize methods and pass them to
 * Calculate. For each level, Calculate repeatedly blurs the working signal, upscales each blurred
 * copy back through every finer level to full length and appends it; between levels it averages
 * the signal down by half. One scratch array is shared by the upscale and downscale steps, so
 * their order inside the loop matters.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.GaussStack.DataObjects;

namespace ElvoTra.Base.GaussStack.Models
{
    public static class GaussStackAlgorithm

    {
        /// <summary>
        /// Counts the halvings, rounded up, that keep the size at MINIMAL_ARRAY_SIZE or above,
        /// capped at the requested count; 100 gives 50, 25, 13, then 7 stops the loop, so 3
        /// iterations.
        /// </summary>
        public static NumberOfIterationsAndSubIterations InitializeNumbersOfIterations(int aOriginalDataSize, int aInitialNumberOfIterations, int aNumberOfSubIterations)
        {
            var numberOfIterations = 0;

            var downscaledSize = aOriginalDataSize;

            for (var i = 0; i < aInitialNumberOfIterations; i++)
            {
                var isUneven = downscaledSize % 2;
                    
                downscaledSize /= 2;
                    
                if (isUneven == 1)
                {
                    downscaledSize++;
                }

                if (downscaledSize < MINIMAL_ARRAY_SIZE)
                {
                    break;
                }
                numberOfIterations++;
            }

            return new NumberOfIterationsAndSubIterations(numberOfIterations, aNumberOfSubIterations);
        }

        public static GaussStackFilters InitializeGaussStackFilters(int aOriginalDataSize, int aNumberOfIterationsCount, int aBlurFilterSize, int aUpscaleFilterSize)
        {
            var sizesOfDownScaledData = createSizesDownScaledData(aOriginalDataSize, aNumberOfIterationsCount);

            var blurValues = createBlurFilter();
            var upscaleValues = createUpscaleFilter();

            var blurFilter = new GaussStackFilter(blurValues, aBlurFilterSize);
            var upscaleFilter = new GaussStackFilter(upscaleValues, aUpscaleFilterSize);

            return new GaussStackFilters(blurFilter, upscaleFilter, sizesOfDownScaledData);
        }

        /// <summary>
        /// Entry 0 is the original length and each next entry is half the previous, rounded up,
        /// e.g. 100, 50, 25.
        /// </summary>
        private static int[] createSizesDownScaledData(int aDataArraySize, int aNumberOfIterations)
        {
            var sizesOfDownscaledData = new int[aNumberOfIterations];

            var size = aDataArraySize;

            for (var i = 0; i < aNumberOfIterations; i++)
            {
                sizesOfDownscaledData[i] = size;

                var remainder = size % 2;
                    
                size /= 2;
                    
                if (remainder == 1)
                {
                    size++;
                }
            }

            return sizesOfDownscaledData;
        }

        /// <summary>
        /// Binomial weights 1, 4, 6, 4, 1 divided by their sum 16 add up to 1, so the blur keeps
        /// the signal level.
        /// </summary>
        private static List<float> createBlurFilter()
        {
            const int binomialSum = 16;

            var filter = createBinomialFilter();
                
            for (var i = 0; i < filter.Count; i++)
            {
                filter[i] /= binomialSum;
            }

            return filter;
        }
        
        /// <summary>
        /// Divided by 8 the same weights add up to 2, offsetting the halving applied when each
        /// coarse value is copied into two fine slots.
        /// </summary>
        private static List<float> createUpscaleFilter()
        {
            const int binomialSum = 8;

            var filter = createBinomialFilter();
                
            for (var i = 0; i < filter.Count; i++)
            {
                filter[i] /= binomialSum;
            }

            return filter;
        }
        
        private static List<float> createBinomialFilter()
        {
            var filter = new List<float>()
            {
                1,
                4,
                6,
                4,
                1
            };

            return filter;
        }

        /// <summary>
        /// Returns 1 + iterations × sub-iterations arrays: the input array itself first, then one
        /// full-length array per sub-iteration.
        /// </summary>
        public static List<float[]> Calculate(float[] aOriginalData, NumberOfIterationsAndSubIterations aNumbersOfIterations, GaussStackFilters aGaussStackFilter)
        {
            var numberOfIterationsCount = aNumbersOfIterations.NumberOfIterations;
            var numberOfSubIterationsCount = aNumbersOfIterations.NumberOfSubIterations;
                        
            // Working copy, so blurring and downscaling never write into the caller's array, which
            // is stored as the stack's first entry.
            var sourceField = aOriginalData.ToArray();
            var targetField = new float[aOriginalData.Length];

            var gaussStack = new List<float[]>() { aOriginalData };

            var sizesOfDownscaledData = aGaussStackFilter.SizesOfDownscaledData;

            for (var i = 0; i < numberOfIterationsCount; i++)
            {
                for (var j = 0; j < numberOfSubIterationsCount; j++)
                { 
                    // Each sub-iteration blurs the previous result, so smoothing accumulates
                    // within a level; only the first sizes[i] entries are meaningful.
                    sourceField = blur(sourceField, sizesOfDownscaledData[i], aGaussStackFilter.BlurFilter);
                    var upscaleField = sourceField.ToArray();
                    
                    // Walks from level i back to level 1, doubling the length each step; for i = 0
                    // nothing is upscaled.
                    for (var k = i; k > 0; k--)
                    {
                        // By now blur has already copied any downscaled values out of this shared
                        // array, so clearing it loses nothing.
                        resetTargetFieldToZero(targetField);

                        fillTargetField(targetField, upscaleField, sizesOfDownscaledData, k);
                        
                        fillTargetFieldIfSizeIsUneven(targetField, sizesOfDownscaledData, upscaleField, k);

                        upscaleField = upscale(targetField, upscaleField, sizesOfDownscaledData[k - 1], aGaussStackFilter.UpscaleFilter);
                    }

                    gaussStack.Add(upscaleField.ToArray());
                }
                // Skipped after the last level, where sizes[i + 1], read by downscale for odd
                // lengths, would be out of range.
                if (i < numberOfIterationsCount -1)
                {
                    // Afterwards sourceField and targetField are the same array until the next
                    // blur returns a new one.
                    sourceField = downscale(targetField, sourceField, sizesOfDownscaledData, i);
                }
            }

            return gaussStack;
        }

        /// <summary>
        /// Convolves only the first aSizeOfDownscaledData entries, leaving the rest zero. Near
        /// edges, out-of-range weights are dropped and the sum is divided by the remaining weight:
        /// at index 0 with FilterSize 2 only 6, 4 and 1 sixteenths apply, so it divides by 11/16.
        /// FilterSize must be at most 2 to keep j + FilterSize within the five weights.
        /// </summary>
        private static float[] blur(float[] aSource, int aSizeOfDownscaledData, GaussStackFilter aBlurFilter)
        {   
            var filterSize = aBlurFilter.FilterSize;
            var filterValues = aBlurFilter.FilterValues;

            var target = new float[aSource.Length];

            for (var i = 0; i < aSizeOfDownscaledData; i++)
            {
                var numerator = 0f;
                var denominator = 0f;

                for (var j = -filterSize; j <= filterSize; j++)
                {
                    var sourceIndex = j + i;
                    
                    if (sourceIndex < 0 || sourceIndex >= aSizeOfDownscaledData)
                    {
                        continue;
                    }
                    
                    numerator += filterValues[j + filterSize] * aSource[sourceIndex];
                    denominator += filterValues[j + filterSize];
                }

                target[i] = numerator / denominator;
            }

            return target;
        }

        private static void resetTargetFieldToZero(float[] aTargetField)
        {
            for (var i = 0; i < aTargetField.Length; i++)
            {
                aTargetField[i] = 0;
            }
        }

        /// <summary>
        /// Copies coarse[i] / 2 into fine slots 2i and 2i + 1 for the first sizes[k-1] / 2 coarse
        /// values.
        /// </summary>
        private static void fillTargetField(float[] aTargetField, float[] aUpscaleField, int[] aSizesOfDownscaledData, int aIndex)
        {
            var limit = aSizesOfDownscaledData[aIndex - 1] / 2;
            for (int i = 0, j = 0; i < limit; i++, j = i * 2)
            {
                aTargetField[j] = aUpscaleField[i] / 2;
                aTargetField[j + 1] = aUpscaleField[i] / 2;
            }
        }

        /// <summary>
        /// An odd fine length leaves the last slot unpaired; it takes the last coarse value halved,
        /// e.g. fine 25 and coarse 13 put coarse[12] / 2 into slot 24.
        /// </summary>
        private static void fillTargetFieldIfSizeIsUneven(float[] aTargetField, int[] aSizesOfDownscaledData, float[] aUpscaleField, int aIndex)
        {
            if (aSizesOfDownscaledData[aIndex - 1] % 2 == 1)
            {
                var i = aSizesOfDownscaledData[aIndex -1] - 1;
                var j = aSizesOfDownscaledData[aIndex ] - 1;
                aTargetField[i] = aUpscaleField[j] / 2;
            }
        }

        /// <summary>
        /// Writes into aUpscaleField in place and returns it. Out-of-range indexes mirror about the
        /// ends without repeating the edge sample: -1 reads 1, and with size 10 index 10 reads 8.
        /// </summary>
        private static float[] upscale(float[] aTargetField, float[] aUpscaleField, int aSizeOfDownscaledData, GaussStackFilter aUpscaleFilter)
        {
            var upscaleFilterSize = aUpscaleFilter.FilterSize;
            var upscaleFilterValues = aUpscaleFilter.FilterValues;
            
            for (var i = 0; i < aSizeOfDownscaledData; i++)
            {
                var value = 0.0f;
                
                for (var j = -upscaleFilterSize; j <= upscaleFilterSize; j++)
                {
                    var sourceIndex = j + i;
                    
                    if (sourceIndex < 0)
                    {
                        sourceIndex = -sourceIndex;
                    }
                    if (sourceIndex >= aSizeOfDownscaledData)
                    {
                        sourceIndex = aSizeOfDownscaledData - 1 - (sourceIndex - (aSizeOfDownscaledData - 1));
                    }
                    
                    value += upscaleFilterValues[j + upscaleFilterSize] * aTargetField[sourceIndex];
                }

                aUpscaleField[i] = value;
            }

            return aUpscaleField;
        }

        /// <summary>
        /// Averages neighbour pairs into the scratch array; an odd length copies the unpaired last
        /// sample, e.g. 25 entries give 12 averages plus source[24] in slot 12.
        /// </summary>
        private static float[] downscale(float[] aTargetField, float[] aSourceField, int[] aSizesOfDownscaledData, int aIndex)
        {
            for (var i = 0; i < aSizesOfDownscaledData[aIndex] / 2; i++)
            {
                int j = i * 2;
                aTargetField[i] = (aSourceField[j] + aSourceField[j + 1]) / 2;
            }

            if (aSizesOfDownscaledData[aIndex] % 2 == 1)
            {
                aTargetField[aSizesOfDownscaledData[aIndex + 1] - 1] = aSourceField[aSizesOfDownscaledData[aIndex] - 1];
            }

            return aTargetField;
        }

        private const int MINIMAL_ARRAY_SIZE = 8;
    }
}
