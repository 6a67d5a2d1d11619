/*
 * Converts wavelengths in nanometers to wavenumber shifts relative to an excitation wavelength,
 * using 10^7/λex - 10^7/λ (10^7 nm per cm, so the result is in cm⁻¹), and converts back. Depending
 * on the method, a value that cannot be converted yields null, throws, drops the affected points
 * or passes through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base
{
    public static class WavenumberConverter
    {
        /// <summary>
        /// Pairs the kept Y values with their wavenumbers; the constructor stores the given array
        /// references.
        /// </summary>
        public class YDataAndXDataWavenumber
        {
            public YDataAndXDataWavenumber(float[] yData, double[] xDataWavenumber)
            {
                YData = yData;
                XDataWavenumber = xDataWavenumber;
            }

            public float[] YData { get; }
            public double[] XDataWavenumber { get; }
        }

        public class ConvertException : Exception
        {
            public ConvertException(string aMessage) : base(aMessage)
            {
                
            }
        }

        /// <summary>
        /// Values below 1e-34, including zero and negatives, give null instead of being divided by.
        /// </summary>
        public static double? NanometerToWavenumberOrNull(double aNanometer, double aExcitationWavelength)
        {
            if (aNanometer < 1e-34 || aExcitationWavelength < 1e-34)
            {
                return null;
            }

            // Example: 800 nm with 785 nm excitation gives 12738.85 - 12500 ≈ 238.85.
            return 10000000d / aExcitationWavelength - 10000000d / aNanometer;
        }

        /// <summary>
        /// All or nothing: a single value that cannot be converted makes the whole result null,
        /// never a shorter array.
        /// </summary>
        public static double[] NanometerToWavenumberIfAllPossible(this double[] aNanometer, double aExcitationWavelength)
        {
            List<double?> converted = aNanometer.Select(x=>NanometerToWavenumberOrNull(x, aExcitationWavelength)).ToList();
            bool allValid = converted.All(x => x != null);
            if (allValid)
            {
                return converted.NotNull().ToArray();
            }

            return null;
        }

        /// <summary>
        /// Inverts the shift with λ = 10^7 / (10^7/λex - shift); 238.85 with 785 excitation gives
        /// 10^7/12500 = 800. A near-zero excitation or denominator returns the input unchanged
        /// rather than throwing.
        /// </summary>
        public static double WavenumberToNanometer(double aWaveNumber, double aExcitationWavelength)
        {
            if (Math.Abs(aExcitationWavelength) < 1e-34)
            {
                return aWaveNumber;
            }

            var denominator = 10000000d / aExcitationWavelength - aWaveNumber;
            if (Math.Abs(denominator) < 1e-34)
            {
                return aWaveNumber;
            }

            return 10000000d / denominator;
        }

        /// <summary>
        /// Converts Nanometers to wavenumbers
        /// </summary>
        /// <param name="aYData">Ydata used for selection of correct YData regarding convertable XData in Nanometers</param>
        /// <param name="aXDataNanometer"></param>
        /// <param name="aExcitationWavelength"></param>
        /// <returns></returns>
        public static YDataAndXDataWavenumber NanometerToWavenumberTakeOnlyCorrectWavenumbers(float[] aYData, double[] aXDataNanometer, double aExcitationWavelength)
        {
            // Throws for mismatched or empty arrays, and also when no point converts.
            if (aYData.Length != aXDataNanometer.Length)
            {
                throw new ArgumentException("Arrays must have same size");
            }

            if (aYData.Length == 0)
            {
                throw new ArgumentException("Empty Array");
            }

            var dataSize = aYData.Length;
            
            float[] tempYData = new float[dataSize];
            double[] tempXData = new double[dataSize];

            int newDataSize = 0;
            // Convertible points are packed to the front of the temporary arrays in their original
            // order, keeping each Y value with its X value. For example, X = [0, 800, -5] keeps
            // only the 800 nm point.
            for (int i = 0; i < dataSize; i++)
            {
                var converted = NanometerToWavenumberOrNull(aXDataNanometer[i], aExcitationWavelength);
                if (converted.HasValue)
                {
                    tempYData[newDataSize] = aYData[i];
                    tempXData[newDataSize] = converted.Value;
                    newDataSize++;
                }
            }

            if (newDataSize == 0)
            {
                    throw new Exception("Could not convert Nanometers to Wavelengths due to wrong X-Data");
            }

            return new YDataAndXDataWavenumber(tempYData.Take(newDataSize).ToArray(), tempXData.Take(newDataSize).ToArray());
        }

        /// <summary>
        /// Throwing variant of NanometerToWavenumberIfAllPossible, which turns its null result into
        /// a ConvertException.
        /// </summary>
        public static double[] NanometerToWavenumberOrThrow(double[] aNanometer, double aEx)
        {
            var converted = NanometerToWavenumberIfAllPossible(aNanometer, aEx);
            if (converted == null)
            {
                throw new ConvertException("Could not convert Nanometers to Wavenumbers");
            }

            return converted;
        }
    }
}
