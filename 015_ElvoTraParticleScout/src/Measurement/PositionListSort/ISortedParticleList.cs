/*
 * Count plus GetEnumerator, which alone lets foreach iterate the positioned particles.
 */
using System.Collections.Generic;

namespace ElvoTra.ParticleScout.Measurement.PositionListSort
{
    public interface ISortedParticleList
    {
        int Count { get; }

        IEnumerator<ParticleWithMeasurementPosition> GetEnumerator();
    }
}
