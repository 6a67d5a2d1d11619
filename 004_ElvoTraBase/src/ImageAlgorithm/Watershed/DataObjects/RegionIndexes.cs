namespace ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects
{ 
    public class RegionIndexes
    {
        /// <summary>
        /// The index of the master region each point belongs to. -1 if yet unknown.
        /// The ida is to mark all points that are in a water basin not yet flooded
        /// with the index of the basin. If they are directly surrounded by points
        /// of another basin they to not become "region 1" but directly the index
        /// of the heigher intensity basin. Else all points of one basin would become
        /// marked with the same index, that would layer between all the master regions.
        /// </summary>
        public int[] CurrentRegionIndexes { get; }

        /// <summary>
        /// The value of all master point indexes is set to -1 while
        /// they take part in merging smaller regions with no intensity difference
        /// to form a larger region, with the index of the lower intensity region.
        /// Only used in calculations for new indexes
        /// </summary>
        public int[] NewRegionIndexes { get; }

        public RegionIndexes(int[] aCurrentRegionIndexes, int[] aNewRegionIndexes)
        {
            this.CurrentRegionIndexes = aCurrentRegionIndexes;
            this.NewRegionIndexes = aNewRegionIndexes;
        }
    }
}
