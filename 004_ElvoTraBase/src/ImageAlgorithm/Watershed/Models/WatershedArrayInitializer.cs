/*
 * Prepares the starting arrays for flooding: per-maximum intensities, a copy of the maxima
 * positions, and a per-pixel label array in which only the seed pixels are labeled.
 */
using System.Linq;
using OpenCvSharp;
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.Models
{
    public static class WatershedArrayInitializer
    {
        public static LocalMaximaIntensitiesWithIndexes InitializeLocalMaximaDataArrays(int[] localMaximaIndexes, Mat intensities)
        {
            var intensitiesIndexer = new Mat<byte>(intensities).GetIndexer();
            var numberOfLocalMaxima = localMaximaIndexes.Length;

            var localMaximaIntensities = new byte[numberOfLocalMaxima];
            // ToArray gives the result its own array, so later changes to the caller's array do
            // not affect it.
            var localMaximaIndexesCopy = localMaximaIndexes.ToArray();

            for (var currentMaximaIndex = 0; currentMaximaIndex < numberOfLocalMaxima; currentMaximaIndex++)
            {
                var intensityIndex = localMaximaIndexes[currentMaximaIndex];
                localMaximaIntensities[currentMaximaIndex] = intensitiesIndexer[0, intensityIndex];
            }
            return new LocalMaximaIntensitiesWithIndexes(localMaximaIntensities, localMaximaIndexesCopy);
        }

        /// <summary>
        /// Every pixel starts with the unflooded marker except each local maximum, which gets its
        /// position in localMaximaIndexes as its region number. Every maximum also starts with the
        /// marker in newRegionIndexes, making it its own master until it is merged. Example: maxima
        /// at pixels [12, 40] label pixel 12 as region 0 and pixel 40 as region 1.
        /// </summary>
        public static RegionIndexes FillRegionArrayWithStartValues(int[] localMaximaIndexes, int numberOfPixels)
        {
            var numberOfLocalMaxima = localMaximaIndexes.Length;
            var newRegionIndexes = new int[numberOfLocalMaxima];

            var regionIndexes = initWithNegativeOnes(numberOfPixels);

            for (int currentMaximaIndex = 0; currentMaximaIndex < numberOfLocalMaxima; currentMaximaIndex++)
            {
                int localMaximaIndex = localMaximaIndexes[currentMaximaIndex];
                regionIndexes[localMaximaIndex] = currentMaximaIndex;
                newRegionIndexes[currentMaximaIndex] = WatershedConstants.PIXEL_VALUE_IF_PIXEL_IS_UNFLOODED;
            }
            return new RegionIndexes(regionIndexes, newRegionIndexes);
        }

        private static int[] initWithNegativeOnes(int numberOfPixels)
        {
            int[] regionIndexes = new int[numberOfPixels];
            for (int currentPositionInRegionIndexes = 0; currentPositionInRegionIndexes < numberOfPixels; currentPositionInRegionIndexes++)
            {
                regionIndexes[currentPositionInRegionIndexes] = WatershedConstants.PIXEL_VALUE_IF_PIXEL_IS_UNFLOODED;
            }
            
            return regionIndexes;
        }
    }
}
