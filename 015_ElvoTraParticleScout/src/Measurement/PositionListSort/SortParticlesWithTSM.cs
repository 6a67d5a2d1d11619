/*
 * Returns particles as a greedy nearest-neighbour walk. The first MoveNext takes the top-left
 * position (highest Y, then lowest X), and each later call takes the remaining particle closest to
 * the last one returned. The object is its own enumerator and removes every particle it returns,
 * so Count shrinks during enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using System.Linq;

namespace ElvoTra.ParticleScout.Measurement.PositionListSort
{
    public class SortParticlesWithTSM : IEnumerator<ParticleWithMeasurementPosition>, ISortedParticleList

    {
        private readonly List<ParticleWithMeasurementPosition> particleWithPositionList;

        private int currentIndex;
        
        private bool first = true;
        
        public SortParticlesWithTSM(IEnumerable<ParticleWithMeasurementPosition> aParticleList)
        {
            particleWithPositionList = aParticleList.ToList();  
            Current = null;
        }

        public ParticleWithMeasurementPosition Current { get; private set; }
        
        object IEnumerator.Current => Current;

        public int Count => particleWithPositionList.Count();

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            if (DeveloperFlags.ParticleScout.Measurement_CreateRandomSpectraFast)
            {
                // Takes the last particle instead of the one with the shortest distance
                if (particleWithPositionList.Count == 0)
                {
                    return false;
                }

                // With the developer flag set, the last remaining item is taken each time, which
                // gives reverse input order.
                currentIndex = particleWithPositionList.Count - 1;
            }
            else
            {

                if (first)
                {
                    if (particleWithPositionList.Count == 0)
                    {
                        return false;
                    }

                    currentIndex = TravelSalesManAlgorithm.GetIndexOfTopLeftPosition(particleWithPositionList.Select(x => x.MeasurementPosition).ToList());
                    first = false;
                }
                else
                {
                    if (particleWithPositionList.Count == 0)
                    {
                        return false;
                    }

                    // Current still holds the previous particle, which is the start point of the
                    // distance search.
                    currentIndex = TravelSalesManAlgorithm.GetIndexOfPointWithShortestDistance(Current.MeasurementPosition, particleWithPositionList.Select(x => x.MeasurementPosition).ToList(), CancellationToken.None);
                }
            }


            Current = particleWithPositionList[currentIndex];

            // Removal keeps a particle from being returned twice; since every step scans the
            // remaining list, a full walk costs about n squared distance checks.
            particleWithPositionList.RemoveAt(currentIndex);

            return true;
        }

        public void Reset()
        {
            // Restarts only from the top-left of the particles still in the list; particles
            // already returned stay removed.
            first = true;
        }

        public IEnumerator<ParticleWithMeasurementPosition> GetEnumerator()
        {
            first = true;
            return this;
        }
    }
}
