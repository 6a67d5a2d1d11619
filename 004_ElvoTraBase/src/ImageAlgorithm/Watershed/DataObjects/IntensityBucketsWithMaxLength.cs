/*
 * The list of buckets that Flood walks, plus MaxBucketLength, which sizes Flood's retry buffer and
 * so must be at least the BucketCount of every bucket.
 */
using System.Collections.Generic;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects
{ 
    public class IntensityBucketsWithMaxLength
    {
        public IntensityBucketsWithMaxLength(List<IntensityBucket> aIntensityBuckets, int aMaxBucketLength)
        {
            this.IntensityBuckets = aIntensityBuckets;
            this.MaxBucketLength = aMaxBucketLength;
        }

        public List<IntensityBucket> IntensityBuckets { get; }

        public int MaxBucketLength { get; set; }
    }
}
