/*
 * An Exception subclass whose only addition is a constructor taking a message.
 */
using System;

namespace ElvoTra.SpectroscopyClient
{
    public class SpectralDataAcquisitionException : Exception
    {
        public SpectralDataAcquisitionException(string message) : base(message)
        {
        }
    }
}
