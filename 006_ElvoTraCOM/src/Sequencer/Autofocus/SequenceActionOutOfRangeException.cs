/*
 * Exception carrying only a message, for sequence actions outside their range.
 */
using System;

namespace ElvoTra.COM.Sequencer.Autofocus
{
    public class SequenceActionOutOfRangeException : Exception
    {
        public SequenceActionOutOfRangeException(string message) : base(message)
        {
        }
    }
}
