/*
 * Immutable snapshot of the finder's two inputs: the particle-to-circle area ratio and a border
 * width in microns, which the finder converts to pixels.
 */
namespace ElvoTra.ParticleScout.Experimental
{
    public class MeasurementPointFinderSettings
    {
        public MeasurementPointFinderSettings(int aCircleRelativeToParticle, double aBorder)
        {
            CircleRelativeToParticle = aCircleRelativeToParticle;
            Border = aBorder;
        }

        public int CircleRelativeToParticle { get; }

        public double Border { get; }
    }
}
