/*
 * Requests a move to a particle or to a real position in microns.
 */
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Measurement
{
    public interface IMoveToPosition
    {
        void MoveToParticle(Particle aParticle);
        void MoveToPosition(RealPositionMicrons aPosition);
    }
}
