using System;
using System.Collections.Generic;

namespace ElvoTra.Base.GaussStack.Models
{
    public static class FilterSteepnessAdjuster
    {
        /// <summary>
        /// Limits how fast the chosen filter widens from point to point: a filter of sigma s may
        /// only be used aSteepness * s points away from where a filter of sigma 0 was chosen, so a
        /// wide filter doesn't smear a narrow structure next to it. The sigmas must grow with the
        /// filter index; indexes are only lowered.
        /// </summary>
        public static void AdjustFilterSteepness(List<float> aSigmas, int aDataSize, int[] aFilterIndexes, float aSteepness)
        {
            var allowedSigma = new double[aDataSize];
            for (int i = 0; i < aDataSize; i++)
            {
                allowedSigma[i] = aSigmas[aFilterIndexes[i]];
            }
            for (int i = 1; i < aDataSize; i++)
            {
                allowedSigma[i] = Math.Min(allowedSigma[i], allowedSigma[i - 1] + 1.0 / aSteepness);
            }
            for (int i = aDataSize - 2; i >= 0; i--)
            {
                allowedSigma[i] = Math.Min(allowedSigma[i], allowedSigma[i + 1] + 1.0 / aSteepness);
            }
            for (int i = 0; i < aDataSize; i++)
            {
                while (aFilterIndexes[i] > 0 && aSigmas[aFilterIndexes[i]] > allowedSigma[i] + 1e-6)
                {
                    aFilterIndexes[i]--;
                }
            }
        }
    }
}
