/*
 * Steps of an intensity-based watershed segmentation on flat pixel arrays. A BGR image becomes an
 * optionally inverted gray image, which is reshaped into one row and sorted by intensity. Local
 * maxima above a noise threshold seed the regions. Flood then visits pixels bucket by bucket,
 * assigning each to a neighboring region or leaving it unassigned between competing masters.
 * Finally each seed is resolved to its master through a lookup table, and all pixel labels are
 * rewritten. Border pixels are never processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OpenCvSharp;
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.Models
{
    public static class WatershedAlgorithm
    {
        /// <summary>
        /// Expects a three-channel BGR input. Inversion turns dark structures into bright peaks, so
        /// the same maximum search and flooding apply to them.
        /// </summary>
        public static Mat CreateGrayImage(Mat rgbImage, bool isInverted)
        {
            var imageGray = new Mat();
            Cv2.CvtColor(rgbImage, imageGray, ColorConversionCodes.BGR2GRAY);

            if (isInverted)
            {
                Cv2.BitwiseNot(imageGray, imageGray);
            }
            return imageGray;
        }

        /// <summary>
        /// Mirrors the offset on the 8-bit scale to match an inverted gray image; for example, 20
        /// becomes 235.
        /// </summary>
        public static double InvertNoiseOffsetIfImageInverted(double noiseOffset, bool isInverted)
        {
            if (isInverted)
            {
                noiseOffset = 255 - noiseOffset;
            }

            return noiseOffset;
        }

        public static IntensityImageWithSortedIndexes GetIntensitiesFromImageWithSortedIndexes(Mat imageGray)
        {
            var originalSize = imageGray.Size();
            // Reshaping to one row lets SortIdx order all pixels at once. The size is saved
            // beforehand because the row no longer carries it.
            imageGray = imageGray.Reshape(0,1);
            // The result is a row of flat pixel indexes ordered from darkest to brightest.
            var indexOfSortedIntensities = imageGray.SortIdx(SortFlags.Ascending);

            return new IntensityImageWithSortedIndexes(imageGray, indexOfSortedIntensities, originalSize);
        }


        public static int[] FindLocalMaximaIndexes(
            Mat intensities,
            Size size,
            double noiseOffset,
            double minimumPeakHeight,
            Mat exclusionMaskOrNull,
            CancellationToken ct)
        {
            var localMaximaIndexes = new List<int>();
            // A pixel qualifies only if it reaches noiseOffset plus minimumPeakHeight, for example
            // 20 + 15 = 35. This cheap test runs before the coordinate conversion and the neighbor
            // checks.
            var intensityThreshold = noiseOffset + minimumPeakHeight;
            var intensitiesIndexer = new Mat<byte>(intensities).GetIndexer();

            int width = size.Width;
            int height = size.Height;

            // currentIndex holds the pixel count and serves only as the loop bound. Indexes are
            // visited in ascending order, so the returned maxima are sorted by flat index.
            for (int currentIndex = width * height, currentPositionInIntensities = 0;
                currentPositionInIntensities < currentIndex;
                currentPositionInIntensities++)
            {
                // Cancellation is checked on every pixel; a cancelled token aborts with
                // OperationCanceledException and no partial result is returned.
                ct.ThrowIfCancellationRequested();
                
                var intensity = intensitiesIndexer[0, currentPositionInIntensities];
                if (Conditions.IntensityIsBelowThreshold(intensity, intensityThreshold))
                {
                    continue;
                }
                
                var positionX = XYPositionCalculator.CalculateXPositionFromIndex(currentPositionInIntensities, width);
                var positionY = XYPositionCalculator.CalculateYPositionFromIndex(currentPositionInIntensities, width);

                // 1 pixel is cropped from the image and the indexers need this to succeed
                if (Conditions.PixelIsOnBorder(new Point(positionX, positionY), width, height))
                {
                    continue;
                }

                // if a pixel is in the mask virtually delete it, because we do not want to mark it as a local maximum
                if (exclusionMaskOrNull is not null && Conditions.EntersExclusionMask(positionX, positionY, width, exclusionMaskOrNull))
                {
                    continue;
                }

                if(Conditions.IsLocalMaxima(positionX, positionY, width,intensitiesIndexer, intensity))
                {
                    localMaximaIndexes.Add(currentPositionInIntensities);
                }
            }

            return localMaximaIndexes.ToArray();
        }
        
        /// <summary>
        /// Assigns unflooded pixels to regions, writing labels in place into
        /// regionIndexes.CurrentRegionIndexes. Buckets are walked from last to first, and so are
        /// the active entries in each bucket. Pixels with no labeled neighbor yet are buffered, and
        /// the same bucket is run again with only those pixels, because neighbors labeled later in
        /// the pass may now reach them. A bucket gets at most two such repeat passes; pixels still
        /// unresolved after that stay unflooded.
        /// </summary>
        public static void Flood(RegionIndexes regionIndexes,
                                 IntensityImage intensityImage,
                                 byte[] localMaximaIntensities,
                                 NoiseOffsetWithMasterRegionFactor settings,
                                 IntensityBucketsWithMaxLength intensityBucketsWithMaxLength,
                                 Mat exclusionMaskOrNull,
                                 CancellationToken ct)
        {
            var intensitiesIndexer = new Mat<byte>(intensityImage.GetIntensities()).GetIndexer();
            var width = intensityImage.GetWidth();
            var height = intensityImage.GetHeight();
            // One buffer is reused for every bucket, so it must hold at least as many entries as
            // the largest BucketCount.
            var intensityBucketBuffer = new int[intensityBucketsWithMaxLength.MaxBucketLength];

            var intensityBuckets = intensityBucketsWithMaxLength.IntensityBuckets;
            for (int currentPositionInIntensityBucket = intensityBuckets.Count - 1; currentPositionInIntensityBucket >= 0; currentPositionInIntensityBucket--)
            {
                ct.ThrowIfCancellationRequested();

                var intensityBucket = intensityBuckets[currentPositionInIntensityBucket];
                int bucketCount = intensityBucket.BucketCount;
                // Counts the pixels deferred in this pass. It restarts at zero for every pass,
                // including repeat passes of the same bucket.
                int bufferIndex = 0;

                for (int currentPositionInBucket = bucketCount - 1; currentPositionInBucket >= 0; currentPositionInBucket--)
                {
                    ct.ThrowIfCancellationRequested();

                    var currentPositionInIntensities = intensityBucket.IntensityIndexes[currentPositionInBucket];
                    // Pixels that are already labeled stay as they are, whether they are seeds or
                    // were labeled earlier in this or a previous pass.
                    if (regionIndexes.CurrentRegionIndexes[currentPositionInIntensities] != WatershedConstants.PIXEL_VALUE_IF_PIXEL_IS_UNFLOODED)
                    {
                        continue;
                    }

                    var positionX = XYPositionCalculator.CalculateXPositionFromIndex(currentPositionInIntensities, width);
                    var positionY = XYPositionCalculator.CalculateYPositionFromIndex(currentPositionInIntensities, width);

                    Point positionOfCurrentPixel = new Point(positionX, positionY);

                    // 1 pixel is cropped from the image and the indexers need this to succeed
                    if (Conditions.PixelIsOnBorder(positionOfCurrentPixel, width, height))
                    {
                        continue;
                    }

                    // if a pixel is in the mask virtually delete it, because we do not want to flood it
                    if (exclusionMaskOrNull is not null && Conditions.PixelIsInExclusionMask(positionOfCurrentPixel, exclusionMaskOrNull))
                    {
                        continue;
                    }

                    var currentIntensity = intensitiesIndexer[0, currentPositionInIntensities];
                    NeighborRegions neighborRegions = NeighborFinder.FindNeighborRegions(regionIndexes, localMaximaIntensities, width, currentIntensity, positionOfCurrentPixel, settings);

                    // When no neighboring region is labeled yet, the pixel is deferred to the
                    // buffer for a repeat pass of this bucket.
                    if (Conditions.NoNeighborsFound(neighborRegions.NumberOfRegions))
                    {
                        intensityBucketBuffer[bufferIndex] = currentPositionInIntensities;
                        bufferIndex++;
                        continue;
                    }

                    // NeighborRegions always sets a highest region once it counts one, so reaching
                    // this point means the neighbor result is inconsistent. It is reported as an
                    // exception rather than used.
                    if(neighborRegions.RegionWithHighestIntensity == null)
                    {
                        throw new Exception("neighborRegions.RegionWithHighestIntensity is null!");
                    }

                    // A single neighboring region simply extends to this pixel.
                    if (Conditions.OneNeighborFound(neighborRegions.NumberOfRegions))
                    {
                        regionIndexes.CurrentRegionIndexes[currentPositionInIntensities] = neighborRegions.RegionWithHighestIntensity.Index;
                        continue;
                    }

                    // Where two or more master regions meet, the pixel is left unflooded so that
                    // it separates them.
                    if (Conditions.MoreThanOneMasterFound(neighborRegions.NumberOfMasters))
                    {
                        continue;
                    }

                    var indexOfRegionWithHighestIntensity = neighborRegions.RegionWithHighestIntensity.Index;
                    // If the brightest neighbor carries the unflooded marker there is no region to
                    // join, so the pixel stays unflooded.
                    if (indexOfRegionWithHighestIntensity == WatershedConstants.PIXEL_VALUE_IF_PIXEL_IS_UNFLOODED)
                    {
                        continue;
                    }

                    // This case covers several neighboring regions with at most one master among
                    // them. The pixel joins the brightest region, and FloodHelper then receives
                    // the index arrays, the neighbor set and the winning index.
                    regionIndexes.CurrentRegionIndexes[currentPositionInIntensities] = indexOfRegionWithHighestIntensity;
                    FloodHelper.AddRegionToRegionWithHighestIntensityValue(regionIndexes, localMaximaIntensities, neighborRegions, indexOfRegionWithHighestIntensity);
                }

                // Trace: NumberOfIterations starts at 0. A first pass with deferred pixels sets it
                // to 1 and repeats; a second sets it to 2 and repeats once more; after a third
                // pass the loop moves on regardless. BucketCount shrinks to the deferred count,
                // and the increment cancels the loop's decrement so the same bucket runs again.
                if (bufferIndex > 0 && intensityBucket.NumberOfIterations < 2)
                {
                    intensityBucket.BucketCount = bufferIndex;
                    intensityBucket.NumberOfIterations++;
                    refillBucketWithValuesFromBuffer(intensityBucketBuffer, intensityBucket);
                    currentPositionInIntensityBucket++;
                    continue;
                }
            }
        }

        /// <summary>
        /// Copies the deferred pixel indexes over the start of the bucket's list. Entries beyond
        /// the new BucketCount keep their old values but are no longer read.
        /// </summary>
        private static void refillBucketWithValuesFromBuffer(int[] buffer, IntensityBucket intensityBucket)
        {
            var bucketCount = intensityBucket.BucketCount;
            var intensityIndexes = intensityBucket.IntensityIndexes;
            for (int i = 0; i < bucketCount; i++)
            {
                intensityIndexes[i] = buffer[i];
            }
        }

        /// <summary>
        /// For each local maximum, follows the NewRegionIndexes chain to its root master and
        /// records that master's index and peak intensity. This gives RelabelRegions a one-step
        /// mapping from seed to master.
        /// </summary>
        public static IndexesLookUpTable CreateIndexesLookUpTables(int numberOfLocalMaxima, int[] newRegionIndexes, byte[] localMaximaIntensities)
        {
            var LULocalMaximaIntensities = new int[numberOfLocalMaxima];
            var LUNewRegionIndexes = new int[numberOfLocalMaxima];

            for (int currentPositionInLocalMaxima = 0; currentPositionInLocalMaxima < numberOfLocalMaxima; currentPositionInLocalMaxima++)
            {
                int masterRegionIndex = getMasterRegionIndex(currentPositionInLocalMaxima, newRegionIndexes);
                LULocalMaximaIntensities[currentPositionInLocalMaxima] = localMaximaIntensities[masterRegionIndex];
                LUNewRegionIndexes[currentPositionInLocalMaxima] = masterRegionIndex;
            }

            return new IndexesLookUpTable(LUNewRegionIndexes, LULocalMaximaIntensities);
        }

        private static int getMasterRegionIndex(int currentMaximaIndex, int[] newRegionIndexes)
        {
            // Each entry points to the maximum it was merged into, and the unflooded marker M ends
            // the chain. With new = [M, 0, 1], maximum 2 resolves through 1 to 0. Every chain must
            // end at a marker.
            for (; newRegionIndexes[currentMaximaIndex] != WatershedConstants.PIXEL_VALUE_IF_PIXEL_IS_UNFLOODED; currentMaximaIndex = newRegionIndexes[currentMaximaIndex]) ;

            return currentMaximaIndex;
        }

        /// <summary>
        /// Rewrites every labeled pixel in place, from its seed number to its master number.
        /// Unflooded pixels keep the marker, and the same array is returned.
        /// </summary>
        public static int[] RelabelRegions(int numberOfPixels, int[] regionIndexes, int[] LUNewRegionIndexes)
        {
            for (int currentPositionInRegionIndexes = 0; currentPositionInRegionIndexes < numberOfPixels; currentPositionInRegionIndexes++)
            {
                var index = regionIndexes[currentPositionInRegionIndexes];
                if (index != WatershedConstants.PIXEL_VALUE_IF_PIXEL_IS_UNFLOODED)
                {
                    regionIndexes[currentPositionInRegionIndexes] = LUNewRegionIndexes[index];
                }
            }

            return regionIndexes;
        }
    }
}
