/*
 * Names the watershed mask levels: background, detection and the watershed result.
 */
namespace ElvoTra.ParticleScout.FindParticles.CreateMask
{
    public enum WatershedDisplayMask
    {
        BackgroundLevel,
        DetectionLevel,
        Watershed
    }
}
