/*
 * Orders particles row by row, with the highest Y first and left to right within equal Y, using
 * RealPositionComparer on each measurement position.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.ParticleScout.Measurement.PositionListSort
{
    public class SortParticlesTopLeftToRightBottomStrategy : ISortedParticleList
    {
        private readonly IEnumerable<ParticleWithMeasurementPosition> sortList;

        public SortParticlesTopLeftToRightBottomStrategy(IEnumerable<ParticleWithMeasurementPosition> particleList)
        {
            Count = particleList.Count();

            var comparer = new RealPositionComparer();
            
            // OrderBy is deferred, so the sort runs against the source on each enumeration, while
            // Count was fixed at construction.
            sortList = particleList.OrderBy(x => x.MeasurementPosition, comparer);
        }

        public int Count { get; }

        public IEnumerator<ParticleWithMeasurementPosition> GetEnumerator()
        {
            return sortList.GetEnumerator();
        }
    }
}
