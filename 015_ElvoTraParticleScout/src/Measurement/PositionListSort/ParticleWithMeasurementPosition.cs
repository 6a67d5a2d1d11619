/*
 * Pairs a Data.Particle with a RealPositionMicrons; the constructor sets both get-only properties
 * once, and they cannot be reassigned afterwards.
 */
namespace ElvoTra.ParticleScout.Measurement.PositionListSort
{
    public class ParticleWithMeasurementPosition
    {
        public Data.Particle Particle { get; }
        public Data.RealPositionMicrons MeasurementPosition { get; }

        public ParticleWithMeasurementPosition(Data.Particle particle, Data.RealPositionMicrons measurementPosition)
        {
            this.Particle = particle;
            this.MeasurementPosition = measurementPosition;
        }
    }
}
