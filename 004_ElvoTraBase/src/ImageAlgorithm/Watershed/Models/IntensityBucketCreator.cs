/*
 * Walks the pixels in the order of the sorted index table and groups those above the intensity
 * threshold into buckets. A new bucket starts whenever a pixel is brighter than the first pixel of
 * the current bucket. GetIntensityBucketsWithMaxLength runs that grouping, writes each bucket's
 * size into BucketCount and returns the buckets together with the largest size. Both the intensity
 * Mat and the index Mat are read as single rows by flat index, and cancellation is checked once
 * per pixel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using System.Threading;
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.Models
{
    public static class IntensityBucketCreator
    {
        public static IntensityBucketsWithMaxLength GetIntensityBucketsWithMaxLength(IntensityImageWithSortedIndexes intensityImageWithSortedIndexes, 
            int numberOfPixels, WatershedSettings settings, CancellationToken ct)
        {
            List<IntensityBucket> intensityBuckets = CreateIntensityBuckets(intensityImageWithSortedIndexes, numberOfPixels, settings, ct);
            int bucketMaxLength = FindMaxBucketLength(intensityBuckets);
            return new IntensityBucketsWithMaxLength(intensityBuckets, bucketMaxLength);
        }

        public static List<IntensityBucket> CreateIntensityBuckets(IntensityImageWithSortedIndexes intensityImageWithSortedIndexes, 
            int numberOfPixels, WatershedSettings settings, CancellationToken ct)
        {
            // The smaller of the two factors gives the lower cutoff, so a pixel that passes for
            // either factor is kept. Example: factors 0.3 and 0.6 use 0.3.
            double minRegionFactor = FloodHelper.FindMin(settings.LocalRegionFactor, settings.MasterRegionFactor);
            MatIndexer<byte> intensitiesIndexer = intensityImageWithSortedIndexes.GetIntensityImage().GetIntensities().GetGenericIndexer<byte>();
            MatIndexer<int> indexesLoockUpTable = intensityImageWithSortedIndexes.GetIndexes().GetGenericIndexer<int>();
            List<IntensityBucket> intensityBuckets = new List<IntensityBucket>();
            // Zero here because the list was just created; it only tracks whether the first bucket
            // exists yet.
            int numberOfBuckets = intensityBuckets.Count;
            int currentBucketIndex = 0;

            for (int intensityPixel = 0; intensityPixel < numberOfPixels; intensityPixel++)
            {
                ct.ThrowIfCancellationRequested();
                // The index table maps sort order to flat pixel position, and the intensity at
                // that position decides bucket membership.
                int currentPosition = indexesLoockUpTable[0, intensityPixel];
                byte currentIntensity = intensitiesIndexer[0, currentPosition];

                if (Conditions.IntensityIsAboveThreshold(currentIntensity, settings, minRegionFactor))
                {
                    if(numberOfBuckets == 0)
                    {
                        addBucket(intensityBuckets);
                        numberOfBuckets++;
                    }
                    else
                    {
                        // Never empty, because each bucket gets its first position in the same
                        // pass that creates it.
                        int firstBucketInLevel = intensityBuckets[currentBucketIndex].IntensityIndexes.FirstOrDefault();
                        byte intensityOfFirstBucketInCurrentRegion = intensitiesIndexer[0, firstBucketInLevel];

                        // Only a rise opens a new bucket; an equal or darker pixel joins the
                        // current one. With ascending order, each bucket holds one intensity
                        // level: 20, 20, 21 gives [20, 20] and [21].
                        if (levelChanged(intensityOfFirstBucketInCurrentRegion, currentIntensity))
                        {
                            addBucket(intensityBuckets);
                            currentBucketIndex++;
                        }
                    }
                    intensityBuckets[currentBucketIndex].IntensityIndexes.Add(currentPosition);
                }
            }

            return intensityBuckets;
        }

        private static bool levelChanged(byte currentIntensityLevel, byte currentIntensity)
        {
            if (currentIntensityLevel < currentIntensity)
            {
                return true;
            }
            return false;
        }

        private static void addBucket(List<IntensityBucket> buckets)
        {
            IntensityBucket addBucket = new IntensityBucket();
            buckets.Add(addBucket);
        }

        /// <summary>
        /// As a side effect it also stores each bucket's count in BucketCount. An empty list
        /// returns 0.
        /// </summary>
        public static int FindMaxBucketLength(List<IntensityBucket> intensityBuckets)
        {
            int maxBucketLength = 0;

            foreach (IntensityBucket bucket in intensityBuckets)
            {
                if (maxBucketLength < bucket.IntensityIndexes.Count)
                {
                    maxBucketLength = bucket.IntensityIndexes.Count;
                }

                bucket.BucketCount = bucket.IntensityIndexes.Count;
            }

            return maxBucketLength;
        }

        private static int getMaxValue(int maxBucketLength, int currentCount)
        {
            if (maxBucketLength < currentCount)
            {
                return currentCount;
            }
            return maxBucketLength;
        }
    }
}
