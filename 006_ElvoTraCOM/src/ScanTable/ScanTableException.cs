/*
 * Defines scan-table exceptions that carry only a message. A base type has three subtypes, for an
 * unreached position, an out-of-range position and an axis that is not locked, so callers can
 * catch all of them through the base.
 */
using System;

namespace ElvoTra.COM.ScanTable
{
    public class ScanTableException : Exception
    {
        public ScanTableException(string message) : base(message)
        {
        }
    }
    
    public class ScanTablePositionNotReachedException : ScanTableException
    {
        public ScanTablePositionNotReachedException(string message) : base(message)
        {
        }
    }
    
    public class ScanTablePositionOutOfRangeException : ScanTableException
    {
        public ScanTablePositionOutOfRangeException(string message) : base(message)
        {
        }
    }
    
    public class ScanTableAxisNotLockedException : ScanTableException
    {
        public ScanTableAxisNotLockedException(string message) : base(message)
        {
        }
    }
}
