/*
 * Exception types for spectrum calculation: a base type that carries a message, and subtypes for
 * oversaturated spectra and for ranges outside the data. The preview catches the base type, while
 * batch runs treat each subtype differently.
 */
using System;
using ElvoTra.Base;
using ElvoTra.ParticleScout.ParticleManager;

namespace ElvoTra.ParticleScout.ParticleManager.SpectrumPropertyCalculator
{
    public class SpectrumCalculationException : Exception
    {
        public SpectrumCalculationException(string message) : base(message)
        {
        }
    }

    public class OversaturatedException : SpectrumCalculationException
    {
        public OversaturatedException() : base("Spectrum is Oversaturated")
        {

        }
    }

    public class RangeNotValidException : SpectrumCalculationException
    {
        public RangeNotValidException(string message) : base(message)
        {
        }
    }
}
