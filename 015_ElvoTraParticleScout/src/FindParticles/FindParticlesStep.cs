/*
 * Names the stages of finding particles, with Undefined before any stage.
 */
namespace ElvoTra.ParticleScout.FindParticles
{
    public enum FindParticlesStep
    {
        Undefined,
        CreateMask,
        FilterParticles
    }
}
