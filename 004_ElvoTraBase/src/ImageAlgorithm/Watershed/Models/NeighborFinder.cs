/*
 * For one pixel, collects the regions found among its four direct neighbours. Each neighbour label
 * is resolved through the merge chain in NewRegionIndexes to the region it now belongs to, and
 * that region is marked as master or not. CalculateIndexOfNeighbor supplies the flat index used
 * here and by Conditions.
 */
using OpenCvSharp;
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.Models
{
    public static class NeighborFinder
    {
        /// <summary>
        /// Offsets as (dx, dy): up, left, right, down.
        /// </summary>
        public static readonly int[,] NeighbourLookupTable =
        {
            { 0, -1 }, { -1, 0 }, { 1, 0 }, { 0, 1 }
        };

        public static NeighborRegions FindNeighborRegions(RegionIndexes regionsWithIndexes, byte[] localMaximaIntensities, int imageWidth, byte currentIntensity, Point pos, NoiseOffsetWithMasterRegionFactor settings)
        {
            NeighborRegions neighborRegions = new NeighborRegions();
            int currentNeighborIndex;
            int currentRegionIndex;

            for (int neighborCounter = 0; neighborCounter < 4; neighborCounter++)
            {
                currentNeighborIndex = CalculateIndexOfNeighbor(pos.X, pos.Y, neighborCounter, imageWidth);
                // Reads the label from the current flood state; unlabelled neighbours hold -1 and
                // are skipped.
                currentRegionIndex = regionsWithIndexes.CurrentRegionIndexes[currentNeighborIndex];

                if (Conditions.PixelIsARegion(currentRegionIndex))
                {
                    currentRegionIndex = findRegionIndexFromCombinedRegionsWithHighestLocalMaxima(currentRegionIndex, regionsWithIndexes.NewRegionIndexes);
                    byte currentRegionIntensity = localMaximaIntensities[currentRegionIndex];
                    bool isMasterRegion = Conditions.IsMasterRegion(currentRegionIntensity, currentIntensity, settings);
                    neighborRegions.AddRegion(currentRegionIndex, currentRegionIntensity, isMasterRegion);
                }
            }
            return neighborRegions;
        }

        public static int CalculateIndexOfNeighbor(int x, int y, int index, int imageWidth)
        {
            // Gives the flat index with no range check. Example: width 10, pixel (3, 2) and index
            // 0 give (3, 1), which is 3 + 1 * 10 = 13.
            return (x + NeighbourLookupTable[index, 0]) + ((y + NeighbourLookupTable[index, 1]) * imageWidth);
        }

        private static int findRegionIndexFromCombinedRegionsWithHighestLocalMaxima(int currentRegionIndex, int[] newRegionIndexes)
        {
            // Follows merge links until it reaches an entry of -1. Example: newRegionIndexes[2] =
            // 5 and newRegionIndexes[5] = -1 turn 2 into 5.
            while (currentRegionIndex != -1 && newRegionIndexes[currentRegionIndex] != -1)
            {
                currentRegionIndex = newRegionIndexes[currentRegionIndex];
            }
            return currentRegionIndex;
        }
    }
}
