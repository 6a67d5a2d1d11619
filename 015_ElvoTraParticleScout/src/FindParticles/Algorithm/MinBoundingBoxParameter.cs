/*
 * Immutable value record holding a minimum bounding box's width, length and aspect ratio.
 */
namespace ElvoTra.ParticleScout.FindParticles.Algorithm
{
    public record MinBoundingBoxParameter(double Width, double Length, double AspectRatio)
    {}
}
