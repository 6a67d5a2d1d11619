/*
 * Exception carrying only a message; SpectralAutofocus throws it when the configured Z span
 * exceeds the travel.
 */
using System;

namespace ElvoTra.COM.Sequencer.Autofocus
{
    public class SpectralAutofocusException : Exception
    {
        public SpectralAutofocusException(string message) : base(message)
        {
        }
    }
}
