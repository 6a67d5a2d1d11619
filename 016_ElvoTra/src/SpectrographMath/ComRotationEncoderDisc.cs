/*
 * Defines the exception raised when encoder readings fail validation and the exception raised when
 * a disc fit is unreliable.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;
using System;

namespace ElvoTra.SpectrographMath
{
    public class UnexpectedEncoderReadingDataException : Exception
    {
        public UnexpectedEncoderReadingDataException(string message)
            : base(message)
        {
        }
    }

    public class ComputingDiscPropertiesException : Exception
    {
        public ComputingDiscPropertiesException(string message)
            : base(message)
        {
        }
    }
}
