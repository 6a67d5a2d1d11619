/*
 * Turns an ideal per-pixel electron spectrum into simulated CCD counts. With noise, each value
 * first gets Poisson shot noise on the signal plus Gaussian read noise with σ equal to the CCD
 * noise. Each value is then divided by the sensitivity, has the offset added, is clipped at the
 * readout limit and is rounded. The result is built eagerly, so random samples are drawn once per
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.Distributions;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrumGeneration
{
    public static class SpectrumGeneration
    {
        /// <summary>
        /// This converts a theoretic Spectrum to one with Camera Properties.
        /// OR from electrons to something a CCD would output.
        /// </summary>
        public static IEnumerable<float> ToCCDSpectrum(this IEnumerable<double> aPureSpectrum, CCDProperties ccdProperties, bool withNoise)
        {
            if(withNoise)
            {
                return aPureSpectrum.Select(value => GaussPeakValueToCCDCount(value, ccdProperties)).ToList();
            }
            return aPureSpectrum.Select(value => ElectronsToCCDCounts(value, ccdProperties)).ToList();
        }

        private static float GaussPeakValueToCCDCount(double aGaussValue, CCDProperties ccdProperties)
        {
            // Read noise is added after the Poisson sample, so the electron sum can be negative.
            return (float)ElectronsToCCDCounts(WithPoissonNoise((double)aGaussValue) + WithGaussNoise(ccdProperties.Noise), ccdProperties);
        }


        private static float ElectronsToCCDCounts(double aElectronIntensity, CCDProperties ccdProperties)
        {
            // Example: 1000 e with sensitivity 2 and offset 100 gives 600 counts. Only the upper
            // limit is clipped; negative values pass through.
            var newValue = aElectronIntensity / ccdProperties.Sensitivity + ccdProperties.ReadoutOffset;
            return (float)Math.Round(newValue > ccdProperties.MaximumReadoutLimit ? ccdProperties.MaximumReadoutLimit : newValue);
        }


        private static double WithPoissonNoise(double aValue)
        {
            // Negative input throws, so negative pure values fail only when noise is requested.
            if (aValue < 0)
            {
                throw new ArgumentOutOfRangeException("must be >= 0");
            }
            else if (aValue == 0)
            {
                // Zero is returned directly because Poisson sampling needs a positive mean.
                return 0.0;
            }
            return Poisson.Sample(aValue);
        }
        private static double WithGaussNoise(double std_Dev)
        {
            return Normal.Sample(0, std_Dev);
        }
    }
}
