/*
 * Holds immutable camera readout parameters that are used to turn electron counts into CCD counts.
 * The constructor and WithReadoutTime both run the plausibility check, so every constructed value
 * passes it. Invalid bypasses the constructor and yields a struct whose fields are all zero.
 */
using System;
using MathNet.Numerics;

namespace ElvoTra.SpectrumGeneration
{
    public struct CCDProperties
    {
        public readonly double Sensitivity;                                // electrons per count [e/cnts]
        public readonly double Noise;                                      // Noise in electrons (not Counts) [e]
        public readonly double ReadoutOffset;                              // Offset to readout values in counts [cnts]
        public readonly double IntegrationTime;                            //in [sec]
        public readonly UInt16 MaximumReadoutLimit;                        // clip readout at this value, should be 2^16-1

        /// <summary>
        /// Defaults are an integration time of 1 ms and a readout limit of 65535.
        /// </summary>
        public CCDProperties(double aSensitivity_electrons_per_count, double aNoise_electrons, double aReadoutOffset_cnts, double aIntegrationTime_sec=0.001, UInt16 aMaxReadoutValue = UInt16.MaxValue)
        {
            Sensitivity = aSensitivity_electrons_per_count;
            Noise = aNoise_electrons;
            ReadoutOffset = aReadoutOffset_cnts;
            IntegrationTime = aIntegrationTime_sec;
            MaximumReadoutLimit = aMaxReadoutValue;
            ThrowIfPlausibilityCheckFails(this);
        }

        /// <summary>
        /// Returns a copy with only the integration time replaced; the copy is checked again.
        /// </summary>
        public CCDProperties WithReadoutTime(double aIntegrationTime_sec)
        {
            return new CCDProperties(this.Sensitivity, this.Noise, this.ReadoutOffset, aIntegrationTime_sec, this.MaximumReadoutLimit);
        }
        private static void ThrowIfPlausibilityCheckFails(CCDProperties properties)
        {
            // Sensitivity and integration time must be positive; noise and offset only
            // non-negative here.
            if (properties.Sensitivity <= 0 || properties.Noise < 0 || properties.ReadoutOffset < 0 || properties.IntegrationTime <= 0.0)
            {
                throw new Exception("Values must be > 0");
            }
            // Noise must be at least half the sensitivity, which also makes zero noise fail.
            // Example: a sensitivity of 2 e/cnt needs a noise of at least 1 e.
            if(properties.Noise<properties.Sensitivity/2)
            {
                throw new Exception("Kleiners Rauschen als Sensitivity/2 ist unrealistisch ==> käme einem nicht existentem Ausleserauschen gleich");
            }
            // The default of 0.001 s passes exactly; 0.0005 s fails.
            if(properties.IntegrationTime<0.001)
            {
                throw new Exception("Integration time must be >= 1ms");
            }
        }

        /// <summary>
        /// default(CCDProperties) is not run through the check, and its zero sensitivity would fail
        /// it.
        /// </summary>
        public static CCDProperties Invalid {  get { return new CCDProperties(); } }
    }
}
