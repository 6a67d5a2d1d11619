/*
 * Navigation destinations, with Nothing meaning no target.
 */
namespace ElvoTra.ParticleScout 
{
    public enum NavigationTarget
    {
        Nothing,
        FindParticles,
        ParticleManager,
        Measurement,
        TrueMatch,
        Report
    }
}
