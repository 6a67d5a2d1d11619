using System.Linq;
using ElvoTra.Base.GaussStack.DataObjects;
using ElvoTra.Base.GaussStack.Models;

namespace ElvoTra.Base.GaussStack
{
    /// <summary>
    /// Noise-adaptive smoothing of a spectrum: each point takes the widest Gauss blur of the stack
    /// that stays within the noise of the data there.
    /// </summary>
    public static class GaussStackCalculator
    {
        private const int initialNumberOfIterations = 10;
        private const int numberOfSubIterations = 2;
        private const int filterSize = 2;
        private const double noiseFactor = 3;

        public static float[] Calculate(float[] aData)
        {
            // The analyzer needs at least five stack entries; shorter data is returned as it is.
            if (aData.Length < 16)
                return aData.ToArray();

            var iterations = GaussStackAlgorithm.InitializeNumbersOfIterations(aData.Length, initialNumberOfIterations, numberOfSubIterations);
            var filters = GaussStackAlgorithm.InitializeGaussStackFilters(aData.Length, iterations.NumberOfIterations, filterSize, filterSize);
            var stack = GaussStackAlgorithm.Calculate(aData, iterations, filters);
            var sigmas = GaussStackSigmaDetector.DetectSigmas(aData.Length, iterations, filters);
            var noise = FastMedian.CalculateNoise(aData, null, 32, 5, true);
            return GaussStackAnalyzer.Analyze(aData, stack, sigmas, new NoiseData(noise, noiseFactor));
        }
    }
}
