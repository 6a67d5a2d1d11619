/*
 * Exception that carries only a message.
 */
using System;

namespace ElvoTra.SpectroscopyClient
{
    public class ReadSpectralDataFromPipeException : Exception
    {
        public ReadSpectralDataFromPipeException(string message) : base(message) { }
    }
}
