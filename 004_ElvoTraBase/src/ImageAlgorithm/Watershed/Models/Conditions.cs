/*
 * Holds the yes/no tests that the watershed steps use: intensity thresholds against the background
 * and detection levels, image border and exclusion mask checks, the master-region ratio test,
 * neighbour counts and the 4-neighbour local maximum test. Every method is stateless and reads
 * only its arguments. The mask checks treat a byte of exactly 255 as excluded, and the
 * neighbour-based checks get their flat indexes from NeighborFinder.
 */
using System;
using OpenCvSharp;
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.Models
{
    public static class Conditions
    {
        /// <summary>
        /// Rejects a pixel if any of three tests hits: it is within 2 of the background level, it
        /// is not above background plus DetectionLevel times minRegionFactor, or it is essentially
        /// zero. Example: background 10, detection 20 and factor 0.5 give a cutoff of 20, so
        /// intensity 20 fails and 21 passes.
        /// </summary>
        public static bool IntensityIsAboveThreshold(byte currentIntensity, WatershedSettings settings, double minRegionFactor)
        {
            if (pixelIsNoise(currentIntensity, settings.BackgroundLevel) || 
                intensityBelowMinPeakHeight(currentIntensity, settings.BackgroundLevel, 
                settings.DetectionLevel, minRegionFactor) || 
                intensityTooLow(currentIntensity))
            {
                return false;
            }
            return true;
        }

        public static bool pixelIsNoise(double intensity, double noiseOffset)
        {
            // The test is inclusive, so with offset 10, intensity 12 counts as noise and 13 does
            // not.
            if (intensity <= (noiseOffset + 2))
            {
                return true;
            }
            return false;
        }

        public static bool intensityBelowMinPeakHeight(double intensity, double noiseOffset, double minimumPeakHeight, double minRegionFactor)
        {
            if (intensity <= noiseOffset + (minimumPeakHeight*minRegionFactor))
            {
                return true;
            }
            return false;
        }

        public static bool intensityTooLow(double intensity)
        {
            // The argument is a double, so it is compared with 1e-3 rather than zero; for byte
            // input this only catches 0.
            if (intensity <= 1e-3)
            {
                return true;
            }
            return false;
        }

        public static bool IntensityIsBelowThreshold(byte intensity, double noiseOffsetAndMinPeakHeight)
        {
            // The comparison is strict, so an intensity equal to the limit is not below it.
            if (intensity < noiseOffsetAndMinPeakHeight)
            {
                return true;
            }
            return false;
        }

        public static bool PixelIsOnBorder(Point pos, int sizeX, int sizeY)
        {
            // True for the outermost one-pixel ring: in a 5x5 image, that is x or y equal to 0 or
            // 4. A pixel that passes has all four direct neighbours inside the image.
            if (pos.X < 1 || pos.X >= sizeX - 1 || pos.Y < 1 || pos.Y >= sizeY - 1)
            {
                return true;
            }
            return false;
        }

        internal static bool EntersExclusionMask(int x, int y, int imageWidth, Mat exclusionMask)
        {
            // Checks the pixel itself at [y, x], then its four direct neighbours through a flat
            // index into the mask, stopping at the first 255. The flat lookups use imageWidth, so
            // the mask must have the image's width and one byte per pixel.
            MatIndexer<byte> exclusionMaskIndexer = exclusionMask.GetGenericIndexer<byte>();
            bool regionIntersectsExclusionMask = false;

            if (exclusionMaskIndexer[y, x] == 255)
            {
                regionIntersectsExclusionMask = true;
            }
            else
            {
                int currentNeighborIndex;

                for (int neighborIndex = 0; neighborIndex < 4; neighborIndex++)
                {
                    currentNeighborIndex = NeighborFinder.CalculateIndexOfNeighbor(x, y, neighborIndex, imageWidth);
                    // Overwritten on each pass; the break keeps the first true result.
                    regionIntersectsExclusionMask = exclusionMaskIndexer[0, currentNeighborIndex] == 255;

                    if (regionIntersectsExclusionMask)
                    {
                        break;
                    }
                }
            }

            return regionIntersectsExclusionMask;
        }

        public static bool PixelIsARegion(int currentRegionIndex)
        {
            // -1 marks a pixel with no region; any other value, including 0, is a region index.
            if (currentRegionIndex != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A neighbouring region is a master when its peak is not at the noise offset and the
        /// current pixel sits low enough relative to it. Example: offset 10, region peak 110 and
        /// pixel 60 give 50/100 = 0.5, which is a master when MasterRegionFactor is above 0.5.
        /// </summary>
        public static bool IsMasterRegion(byte regionIntensity, byte currentPixelIntensity, NoiseOffsetWithMasterRegionFactor settings)
        {
            double centerPixelIntensity = currentPixelIntensity - settings.NoiseOffset; 
            double neighborPixelIntensity = regionIntensity - settings.NoiseOffset;
            bool neighborIsNotZero = checkIfIntensityOverZero(regionIntensity, settings.NoiseOffset);
            bool isMasterRegion = checkIfMasterRegion(centerPixelIntensity, neighborPixelIntensity, settings.MasterRegionFactor);
            return neighborIsNotZero && isMasterRegion;
        }

        internal static bool PixelIsInExclusionMask(Point pos, Mat exclusionMask)
        {
            MatIndexer<byte> exclusionMaskIndexer = exclusionMask.GetGenericIndexer<byte>();
            if (exclusionMaskIndexer[pos.Y, pos.X] == 255)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Receives the region intensity from IsMasterRegion. It is true when that intensity is
        /// above zero and not within 1e-3 of the noise offset, so a true result rules out a zero
        /// denominator in the ratio.
        /// </summary>
        private static bool checkIfIntensityOverZero(int centerIntensity, double noiseOffset)
        {
            if ((centerIntensity > 1e-3) && Math.Abs(centerIntensity - noiseOffset) > 1e-3)
            {
                return true;
            }
            return false;
        }

        private static bool checkIfMasterRegion(double centerIntensity, double neighborIntensity, double isMasterRegionFactor)
        {
            // The test is strict: with a factor of 0.5, a ratio of exactly 0.5 is not a master.
            if ((centerIntensity/neighborIntensity) < isMasterRegionFactor)
            {
                return true;
            }
            return false;
        }

        public static bool NoNeighborsFound(int numberOfRegions)
        {
            if (numberOfRegions == 0)
            {
                return true;
            }
            return false;
        }

        public static bool OneNeighborFound(int numberOfRegions)
        {
            if (numberOfRegions == 1)
            {
                return true;
            }
            return false;
        }

        public static bool MoreThanOneMasterFound(int numberOfMasters)
        {
            // Only counts above one return true; exactly one master returns false.
            if (numberOfMasters > 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the four direct neighbours and stays a maximum while the pixel is at least as
        /// bright as each one and at most two of them share its value. Example: 50 with neighbours
        /// 50, 50, 40, 30 passes; 50 with 50, 50, 50 fails at the third tie. Neighbour indexes are
        /// computed without range checks, so callers keep (x, y) off the image border.
        /// </summary>
        public static bool IsLocalMaxima(int x, int y, int imageWidth, MatIndexer<byte> intensitiesIndexer, byte currentIntensity)
        {
            bool isMaxima = true;
            int maximaCounter = 0;
            int currentNeighborIndex;
            int currentNeighborIntensity;

            for (int neighborCounter = 0; neighborCounter < 4 & isMaxima; neighborCounter++)
            {
                currentNeighborIndex = NeighborFinder.CalculateIndexOfNeighbor(x, y, neighborCounter, imageWidth);
                // Reads the intensity Mat as a single row, so the position is the flat index x + y
                // * width.
                currentNeighborIntensity = intensitiesIndexer[0, currentNeighborIndex];
                incrementCountIfEqualsNeighborIntensity(ref maximaCounter, currentIntensity, currentNeighborIntensity);
                isMaxima = IntensityIsMaxima(isMaxima, currentIntensity, currentNeighborIntensity, maximaCounter);

                if (!isMaxima)
                {
                    break;
                }
            }
            return isMaxima;
        }

        private static void incrementCountIfEqualsNeighborIntensity(ref int counter, byte currentIntensity, int currentNeighborIntensity)
        {
            if (currentIntensity == currentNeighborIntensity)
            {
                counter++;
            }
        }

        /// <summary>
        /// Takes the running result, so once false it stays false. The tie limit of 2 is checked
        /// after the current neighbour has been counted.
        /// </summary>
        public static bool IntensityIsMaxima(bool isMaxima, byte currentIntensity, int currentNeighborIntensity, int maximaCounter)
        {
            if (isMaxima && currentIntensity >= currentNeighborIntensity && maximaCounter <= 2)
            {
                return true;
            }
            return false;
        }

    }
}
