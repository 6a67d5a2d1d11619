/*
 * Turns the final region labels into a binary mask. A labelled pixel becomes 255 when no
 * 8-neighbour carries a different label and it is bright enough relative to its region's peak;
 * otherwise it becomes 0. Unlabelled pixels are not written, so they keep whatever the mask
 * already held. Pixels dropped for touching another region are set to -1 in the label array during
 * the row-major scan, so pixels scanned later see them as unlabelled.
 */
using OpenCvSharp;
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.Models
{
    public static class MaskCreator
    {
        /// <summary>
        /// The first four rows are the direct neighbours in NeighborFinder's order, and the last
        /// four are the diagonals.
        /// </summary>
        public static readonly int[,] eightNeighborsLookupTable =
        {
            { 0, -1 }, { -1, 0 }, { 1, 0 }, { 0, 1 }, { -1, -1 }, { -1, 1 }, { 1, 1 }, { 1, -1 }
        };

        public static void CreateMask(Size imageSize, Mat value, int[] regions, Mat intensities, byte[] localMaximaIntensities, double noiseOffset, double localRegionFactor)
        {
            int sizeX = imageSize.Width;
            int sizeY = imageSize.Height;
            MatIndexer<byte> valueIndexer = value.GetGenericIndexer<byte>();
            MatIndexer<byte> intensitiesIndexer = intensities.GetGenericIndexer<byte>();

            for (int y = 0; y < sizeY; y++)
            {
                for (int x = 0; x < sizeX; x++)
                {
                    int currenPositionIndex = x + (y * sizeX);
                    int currentRegionIndex = regions[currenPositionIndex];

                    if (currentRegionIndex != -1)
                    {
                        // The neighbour check runs first and may relabel the pixel as -1. The
                        // brightness test is relative to the region's peak above noise: offset 10,
                        // peak 110 and factor 0.3 give 30, so the pixel needs an intensity above
                        // 40.
                        if (!removePixelIfConnectedToOtherRegionByCorner(currenPositionIndex, x, y, sizeX, regions) && intensitiesIndexer[0, currenPositionIndex] - noiseOffset >
                            (localMaximaIntensities[currentRegionIndex] - noiseOffset) * localRegionFactor)
                        {
                            valueIndexer[y, x] = 255;
                        }
                        else
                        {
                            valueIndexer[y, x] = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Goes through all eight neighbours and compares only flat indexes that fall inside the
        /// array. Because it writes -1 into regions, a neighbour removed earlier in the scan no
        /// longer counts as a different region.
        /// </summary>
        private static bool removePixelIfConnectedToOtherRegionByCorner(int currenPositionIndex, int x, int y, int imageWidth, int[] regions)
        {
            int arrayLength = regions.Length;
            bool pixelGetsRemoved = false;

            for (int neighborCounter = 0; neighborCounter < 8; neighborCounter++)
            {
                int xn = x + eightNeighborsLookupTable[neighborCounter, 0];
                 int yn = y + eightNeighborsLookupTable[neighborCounter, 1];
                int currentNeighborIndex = xn + yn * imageWidth;

                if (isIndexOutOfBounds(currentNeighborIndex, arrayLength) && regions[currentNeighborIndex] > -1 && regions[currentNeighborIndex] != regions[currenPositionIndex])
                {
                    regions[currenPositionIndex] = -1;
                    pixelGetsRemoved = true;
                }
            }

            return pixelGetsRemoved;
        }

        private static bool isIndexOutOfBounds(int currentNeighborIndex, int arrayLength)
        {
            // True when the index lies inside the array.
            if (currentNeighborIndex >= 0 && currentNeighborIndex < arrayLength)
            {
                return true;
            }
            return false;
        }

    }
}
