/*
 * Signals that the sample positioner stopped moving before it reached the requested target.
 */
using System;

namespace ElvoTra.COM.Positioner
{
    public class SamplePositionerPositionNotReachedException : Exception
    {
        public SamplePositionerPositionNotReachedException(string message) : base(message) { }
    }
}
