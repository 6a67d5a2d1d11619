/*
 * Merges neighbouring regions into one target region during flooding and provides a small minimum
 * helper.
 */
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.Models
{
    public static class FloodHelper
    {
        public static void AddRegionToRegionWithHighestIntensityValue(RegionIndexes regionsWithIndexes, byte[] localMaximaIntensities, NeighborRegions neighborRegions, int indexOfRegionWithHighestIntensity)
        {
            remapRegionData(neighborRegions, localMaximaIntensities, indexOfRegionWithHighestIntensity, regionsWithIndexes.NewRegionIndexes);
        }

        /// <summary>
        /// Walks the neighbour entries from the second last down to the first and leaves the last
        /// entry alone. Each visited region takes the target's peak intensity and points to the
        /// target in newRegionIndexes, so NeighborFinder's chain lookup later resolves it to the
        /// target. Example: entries 3, 7, 9 with target 9 remap 7 and 3 to 9.
        /// </summary>
        private static void remapRegionData(NeighborRegions neighborRegions, byte[] localMaximaIntensities, int indexOfRegionWithHighestIntensity, int[] newRegionIndexes)
        {
            for (int regionIndex = neighborRegions.NumberOfRegions - 2; regionIndex >= 0; regionIndex--)
            {
                int currentIndex = neighborRegions.RegionIntensitiesWithIndexes[regionIndex].Index;
                localMaximaIntensities[currentIndex] = localMaximaIntensities[indexOfRegionWithHighestIntensity];
                newRegionIndexes[currentIndex] = indexOfRegionWithHighestIntensity;
            }
        }

        public static double FindMin(double x, double y)
        {
            // On a tie it returns y, which has the same value.
            if (x < y)
            {
                return x;
            }
            return y;
        }
    }
}
