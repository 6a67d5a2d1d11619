/*
 * Exception that carries a message, and optionally wraps the exception that caused it.
 */
using System;

namespace ElvoTra.ParticleScout.Measurement
{
    public class SpectrumMeasurementException : Exception
    {

        public SpectrumMeasurementException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passing the cause on keeps it reachable as InnerException, along with its own stack
        /// trace.
        /// </summary>
        public SpectrumMeasurementException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
