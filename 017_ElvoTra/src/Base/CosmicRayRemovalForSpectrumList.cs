using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base
{
    /// <summary>
    /// Removes cosmic-ray spikes from repeated spectra of the same spot. Each spectrum is compared
    /// with the pixel-wise median of the list (a single spectrum with its own running median); the
    /// difference, less its running median (offset), is checked against its local noise. Pixels
    /// above NoiseFactor times the noise are spikes, their neighbours too while they stay above
    /// NeighborNoiseFactor times the noise; spike pixels are replaced by linear interpolation.
    /// </summary>
    public static class CosmicRayRemovalForSpectrumList
    {
        /// <summary>
        /// Saved with ParticleScout's measurement configuration (CRRConfiguration).
        /// </summary>
        [ElvoTraSave("D1AB3DB1-9F3F-46E0-9BA9-02CFFEF7A778")]
        public class Settings
        {
            [ElvoTraSave("FDED535C-871D-43C7-8BBA-57FAC8FBD88F")]
            public int MedianFilterSizeForOffsetSubtraction = 16;
            [ElvoTraSave("5A6E2CBF-D7A4-445F-86E6-75DF66E1744C")]
            public int MedianFilterSizeForNoiseEstimation = 32;
            [ElvoTraSave("D67B63A9-3B4D-4904-AE5C-2D4A822620B5")]
            public float NoiseFactor = 10f;
            [ElvoTraSave("0BB6A47E-DC84-4F8D-BAE4-37CE33431985")]
            public float NeighborNoiseFactor = 1f;
        }

        public class Result
        {
            public readonly List<float[]> InterpolatedSpectra;
            public readonly List<bool[]> SpikeMasks;

            public Result(List<float[]> aInterpolatedSpectra, List<bool[]> aSpikeMasks)
            {
                InterpolatedSpectra = aInterpolatedSpectra;
                SpikeMasks = aSpikeMasks;
            }
        }

        public static Result Calculate(IList<float[]> aSpectra, Settings aSettings)
        {
            if (aSpectra.Count == 0)
                return new Result(new List<float[]>(), new List<bool[]>());
            int length = aSpectra[0].Length;
            if (aSpectra.Any(x => x.Length != length))
                throw new ArgumentException("all spectra must have the same length");

            float[] reference = null;
            if (aSpectra.Count > 1)
            {
                reference = new float[length];
                var values = new float[aSpectra.Count];
                for (int i = 0; i < length; i++)
                {
                    for (int k = 0; k < aSpectra.Count; k++)
                        values[k] = aSpectra[k][i];
                    reference[i] = FastMedian.Median(values, 0, values.Length - 1);
                }
            }

            var interpolated = new List<float[]>();
            var masks = new List<bool[]>();
            foreach (var spectrum in aSpectra)
            {
                var basis = reference ?? FastMedian.MedianFilter(spectrum, aSettings.MedianFilterSizeForOffsetSubtraction);
                var diff = spectrum.Select((x, i) => x - basis[i]).ToArray();
                var offset = FastMedian.MedianFilter(diff, aSettings.MedianFilterSizeForOffsetSubtraction);
                diff = diff.Select((x, i) => x - offset[i]).ToArray();
                var noise = FastMedian.CalculateNoise(spectrum, null, aSettings.MedianFilterSizeForNoiseEstimation, 1, true);

                var mask = new bool[length];
                for (int i = 0; i < length; i++)
                {
                    if (mask[i] || diff[i] <= aSettings.NoiseFactor * noise[i])
                        continue;
                    mask[i] = true;
                    for (int j = i - 1; j >= 0 && !mask[j] && diff[j] > aSettings.NeighborNoiseFactor * noise[j]; j--)
                        mask[j] = true;
                    for (int j = i + 1; j < length && diff[j] > aSettings.NeighborNoiseFactor * noise[j]; j++)
                        mask[j] = true;
                }
                interpolated.Add(interpolateMasked(spectrum, mask));
                masks.Add(mask);
            }
            return new Result(interpolated, masks);
        }

        private static float[] interpolateMasked(float[] aSpectrum, bool[] aMask)
        {
            var result = (float[])aSpectrum.Clone();
            int i = 0;
            while (i < result.Length)
            {
                if (!aMask[i]) { i++; continue; }
                int start = i;
                while (i < result.Length && aMask[i]) i++;
                int left = start - 1, right = i;
                for (int k = start; k < i; k++)
                {
                    if (left < 0 && right >= result.Length) result[k] = 0;
                    else if (left < 0) result[k] = aSpectrum[right];
                    else if (right >= result.Length) result[k] = aSpectrum[left];
                    else result[k] = aSpectrum[left] + (aSpectrum[right] - aSpectrum[left]) * (k - left) / (right - left);
                }
            }
            return result;
        }
    }
}
