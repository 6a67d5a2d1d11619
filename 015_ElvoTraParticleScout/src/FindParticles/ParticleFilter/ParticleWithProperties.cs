/*
 * Pairs a particle with whether it lies on an edge and with its contour points, all fixed at
 * construction; the filter step receives lists of these.
 */
using OpenCvSharp;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.FindParticles.ParticleFilter
{
    internal class ParticleWithProperties
    {

        public ParticleWithProperties(Particle aParticle, bool aIsOnEdge, Point[] aContourPoints)
        {
            Particle = aParticle;
            IsOnEdge = aIsOnEdge;
            ContourPoints = aContourPoints;
        }

        public Particle Particle { get; }
        public bool IsOnEdge { get; }
        public Point[] ContourPoints { get; }
    }
}
