/*
 * Declares an exception type for out-of-range physical property values and a positional record
 * grouping a disc radius with the smallest and largest encoder readings, compared by value.
 */
using System;
using System.Runtime.Serialization;

namespace ElvoTra.SpectrographMath
{
    [Serializable]
    public class PhysicalPropertyOutOfRangeException : Exception
    {
        public PhysicalPropertyOutOfRangeException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Serialization constructor that rebuilds the exception's message and state from stored
        /// SerializationInfo.
        /// </summary>
        public PhysicalPropertyOutOfRangeException(
           SerializationInfo info,
           StreamingContext context)
            : base(info, context)
        {
        }
    }
    public record EncoderDiscProperties(double DiscRadius_um, uint Smallest_EncoderReading, uint Largest_EncoderReading)
    {
    }
}
