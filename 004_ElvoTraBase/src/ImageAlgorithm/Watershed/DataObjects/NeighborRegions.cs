/*
 * Collects the distinct regions around a pixel during flooding. The brightest region is kept apart
 * from the rest, and the class counts how many regions and how many master regions were seen.
 */
using System.Collections.Generic;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects
{
    public class NeighborRegions
    {
        public List<IntensityWithIndex> RegionIntensitiesWithIndexes { get; private set; } = new List<IntensityWithIndex>();

        public IntensityWithIndex RegionWithHighestIntensity { get; private set; }

        public int NumberOfRegions { get; private set; }

        public int NumberOfMasters { get; private set; }

        /// <summary>
        /// Example: adding (5, 100), then (7, 120), then (5, 90) leaves 7 as the highest, [5] in
        /// the list, and NumberOfRegions at 2. The third call is a duplicate and changes nothing,
        /// including the master count.
        /// </summary>
        public void AddRegion(int regionIndex, byte regionIntensity, bool isMasterRegion)
        {
            if (checkIfRegionAlreadyAdded(regionIndex))
            {
                return;
            }

            IntensityWithIndex newRegion = new IntensityWithIndex(regionIndex, regionIntensity);
            // On equal intensity the region added first stays highest, because only a strictly
            // greater intensity replaces it.
            if (RegionWithHighestIntensity == null)
            {
                RegionWithHighestIntensity = newRegion;
            }
            else if (RegionWithHighestIntensity.Intensity < regionIntensity)
            {
                RegionIntensitiesWithIndexes.Add(RegionWithHighestIntensity);
                RegionWithHighestIntensity = newRegion;
            }
            else
            {
                RegionIntensitiesWithIndexes.Add(newRegion);
            }

            incrementIfMasterRegion(isMasterRegion);
            incrementNumberOfRegions();
        }

        /// <summary>
        /// A region counts as already added if it is the current highest or anywhere in the list,
        /// because the highest is not stored in the list.
        /// </summary>
        private bool checkIfRegionAlreadyAdded(int regionIndex)
        {
            return RegionIntensitiesWithIndexes.Exists(x => x.Index == regionIndex) ||
                               RegionWithHighestIntensity != null && RegionWithHighestIntensity.Index == regionIndex;
        }

        private void incrementIfMasterRegion(bool isMasterRegion)
        {
            if (isMasterRegion)
            {
                NumberOfMasters += 1;
            }
        }

        private void incrementNumberOfRegions()
        {
            NumberOfRegions += 1;
        }
    }
}
