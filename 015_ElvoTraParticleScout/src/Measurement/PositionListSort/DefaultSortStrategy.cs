/*
 * Keeps particles in input order: the constructor copies the sequence into a list once, so Count
 * and every enumeration read the same items even if the source later changes.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.ParticleScout.Measurement.PositionListSort
{
    public class DefaultSortStrategy : ISortedParticleList
    {
        private readonly List<ParticleWithMeasurementPosition> particleList;

        public DefaultSortStrategy(IEnumerable<ParticleWithMeasurementPosition> aParticleList)
        {
            particleList = aParticleList.ToList();
        }

        public int Count => particleList.Count;

        public IEnumerator<ParticleWithMeasurementPosition> GetEnumerator()
        {
            return particleList.GetEnumerator();
        }
    }
}
