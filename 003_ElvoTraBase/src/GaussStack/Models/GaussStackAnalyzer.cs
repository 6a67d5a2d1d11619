/*
 * Builds a filtered signal by choosing, per point, one entry of a precomputed Gauss stack and
 * taking that point's value from it. Points where the third stack entry differs from the input by
 * more than four times the local noise keep entry 0, the unsmoothed input; the others get the
 * highest entry that stays within noise tolerance of the fifth entry around them. The chosen
 * indexes then go through FilterSteepnessAdjuster.AdjustFilterSteepness before the values are
 * picked.
 */
using System.Collections.Generic;
using ElvoTra.Base.GaussStack.DataObjects;

namespace ElvoTra.Base.GaussStack.Models
{
    public static class GaussStackAnalyzer
    {
        public static float[] Analyze(float[] aOriginalData, List<float[]> aGaussStack, List<float> aSigmas, NoiseData aNoiseData)
        {
            var originalDataSize = aOriginalData.Length;

            var filterIndexes = createFilterIndexes(aOriginalData, aNoiseData.Noise, aGaussStack);

            const int gaussShift = 4;

            // Runs from the last entry down and assigns only points still at -1, so the highest
            // acceptable entry wins.
            for (var i = aGaussStack.Count - 1; i >= 0; i--)
            {
                var gaussData = aGaussStack[i];
                var shiftedGaussIndex = getShiftedGaussIndex(gaussShift, i);
                var dataForComparison = getDataForComparison(aGaussStack);

                for (var k = 0; k < originalDataSize; k++)
                {
                    if (filterIndexes[k] != -1 || !isFilterResultAcceptable(aNoiseData, originalDataSize, gaussData, dataForComparison, k))
                    {
                        continue;
                    }
                    
                    filterIndexes[k] = shiftedGaussIndex;
                }
            }
            
            // Points no entry accepted fall back to 0, the original data, so every index is valid
            // for createFilteredData.
            setFilterIndexesToZeroForNegativeValues(originalDataSize, filterIndexes);

            FilterSteepnessAdjuster.AdjustFilterSteepness(aSigmas, aOriginalData.Length, filterIndexes, 4f);

            return createFilteredData(aGaussStack, originalDataSize, filterIndexes);
        }

        private static int[] createFilterIndexes(float[] aOriginalData, float[] aNoise, List<float[]> gaussStack)
        {
            // The third stack entry is the reference; 0 marks a point fixed to the original data,
            // -1 a point still open for smoothing.
            var sourceSignalChange = gaussStack[2];
            var originalDataSize = aOriginalData.Length;

            var filterIndexes = new int[originalDataSize];
            for (var i = 0; i < originalDataSize; i++)
            {
                if (isFilterApplicable(aOriginalData, aNoise, sourceSignalChange, i))
                {
                    filterIndexes[i] = 0;
                }
                else
                {
                    filterIndexes[i] = -1;
                }
            }

            return filterIndexes;
        }

        /// <summary>
        /// A point qualifies when its own change exceeds four times its noise or, for indexes 1 to
        /// size - 3, when the summed change of it and both neighbours does. With noise 0.1 the
        /// threshold is 0.4: a change of 0.5 qualifies alone, 0.2 needs the neighbours.
        /// </summary>
        private static bool isFilterApplicable(float[] aOriginalData, float[] aNoise, float[] aSourceSignalChange, int aK)
        {
            const double signalToNoise = 4;
            var originalDataSize = aOriginalData.Length;
            
            var changeAtPosition = aSourceSignalChange[aK] - aOriginalData[aK];
            var isApplicable = false;
            if (System.Math.Abs(changeAtPosition) > aNoise[aK] * signalToNoise)
            {
                isApplicable = true;
            }
            else if (aK > 0 && aK < originalDataSize - 2)
            {
                var changeBeforePosition = aSourceSignalChange[aK - 1] - aOriginalData[aK - 1];
                var changeAfterPosition = aSourceSignalChange[aK + 1] - aOriginalData[aK + 1];
                isApplicable = System.Math.Abs(changeBeforePosition + changeAtPosition + changeAfterPosition) > aNoise[aK] * signalToNoise;
            }

            return isApplicable;
        }

        /// <summary>
        /// Indexes of 4 or more are lowered by 4, so 6 becomes 2; lower ones stay unchanged.
        /// </summary>
        private static int getShiftedGaussIndex(int aGaussShift, int aGaussIndex)
        {
            var shiftedGaussIndex = aGaussIndex;
            if (aGaussIndex >= aGaussShift)
            {
                shiftedGaussIndex = aGaussIndex - aGaussShift;
            }

            return shiftedGaussIndex;
        }

        /// <summary>
        /// Returns the fifth stack entry with a half-width of 8, so the stack needs at least five
        /// arrays.
        /// </summary>
        private static DataWithSize getDataForComparison(List<float[]> aGaussStack)
        {
            var data = aGaussStack[4];
            var size = 8;
            return new DataWithSize(data, size);
        }

        /// <summary>
        /// Rejects a candidate if, at any in-range index within Size points either side, it differs
        /// from the comparison data by more than NoiseFactor times the noise there; factor 2 and
        /// noise 0.1 allow at most 0.2.
        /// </summary>
        private static bool isFilterResultAcceptable(NoiseData aNoiseData, int aOriginalDataSize, float[] aFilterData, DataWithSize aDataForComparison, int aLoopIndex)
        {
            var isAcceptable = true;
            var comparisonSize = aDataForComparison.Size;
            var comparisonData = aDataForComparison.Data;
            var noiseFactor = aNoiseData.NoiseFactor;
            var noise = aNoiseData.Noise;

            for (var i = -comparisonSize; i <= comparisonSize; i++)
            {
                var index = i + aLoopIndex;

                if (index >= 0 && index < aOriginalDataSize && System.Math.Abs(aFilterData[index] - comparisonData[index]) > noiseFactor * noise[index])
                {
                    isAcceptable = false;
                    break;
                }
            }

            return isAcceptable;
        }
        
        private static void setFilterIndexesToZeroForNegativeValues(int aOriginalDataSize, int[] aFilterIndexes)
        {
            for (var i = 0; i < aOriginalDataSize; i++)
            {
                if (aFilterIndexes[i] == -1)
                {
                    aFilterIndexes[i] = 0;
                }
            }
        }

        /// <summary>
        /// Each output value comes from the stack entry chosen for that index, at the same
        /// position.
        /// </summary>
        private static float[] createFilteredData(List<float[]> gaussStack, int originalDataSize, int[] filterIndexes)
        {
            var filteredData = new float[originalDataSize];

            for (var i = 0; i < originalDataSize; i++)
            {
                var data = gaussStack[filterIndexes[i]];
                filteredData[i] = data[i];
            }

            return filteredData;
        }
    }
}
