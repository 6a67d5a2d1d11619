/*
 * Selects whether particle masks come from thresholding or watershed segmentation.
 */
namespace ElvoTra.ParticleScout.FindParticles.CreateMask
{
    public enum MaskCalculatorAlgorithm
    {
        Threshold,
        WaterShed,
    }
}
