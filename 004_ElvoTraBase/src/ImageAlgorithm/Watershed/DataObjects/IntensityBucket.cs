/*
 * A group of flat pixel indexes that WatershedAlgorithm.Flood processes together. Only the first
 * BucketCount entries are active, and NumberOfIterations counts the repeat passes over unresolved
 * pixels.
 */
using System.Collections.Generic;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects
{ 
    public class IntensityBucket
    {
        public int NumberOfIterations { get; set; }
        
        public int BucketCount { get; set; }
        
        public List<int> IntensityIndexes { get; }

        public IntensityBucket()
        {
            IntensityIndexes = new List<int>();
        }
    }
}
