/*
 * Carries a per-point noise array and a scalar factor that the analyzer multiplies with it into
 * tolerances.
 */
namespace ElvoTra.Base.GaussStack.DataObjects
{
    public class NoiseData
    {
        public NoiseData(float[] aNoise, double aNoiseFactor)
        {
            Noise = aNoise;
            NoiseFactor = aNoiseFactor;
        }

        public float[] Noise { get; }
        public double NoiseFactor { get; }
    }
}
