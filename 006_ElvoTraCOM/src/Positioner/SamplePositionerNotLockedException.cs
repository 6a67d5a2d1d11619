/*
 * Signals a sample positioner move or unlock that was attempted without holding its lock.
 */
using System;

namespace ElvoTra.COM.Positioner
{
    public class SamplePositionerNotLockedException : Exception
    {
        public SamplePositionerNotLockedException() { }
    }
}
