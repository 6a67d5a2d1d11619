/*
 * Defines the exceptions the CCD client code throws when a camera is unavailable, cannot be
 * locked, is not locked or is already locked. CCDCameraException is the base only for the
 * unavailable and not-lockable cases.
 */
using System;

namespace ElvoTra.SpectroscopyClient
{
    public class CCDCameraException : Exception
    {
        public CCDCameraException(string message) : base(message)
        {
        }
    }
}

namespace ElvoTra.SpectroscopyClient
{
    public class CCDCameraNotLockableException : CCDCameraException
    {
        public CCDCameraNotLockableException(string message) : base(message)
        {
            
        }
    }

    /// <summary>
    /// Derives from Exception, not from CCDCameraException, so a catch on CCDCameraException does
    /// not handle it.
    /// </summary>
    public class CCDCameraNotLockedException : Exception
    {
        public CCDCameraNotLockedException(string message) : base(message)
    {
            
        }
    }

    public class CCDCameraNotAvailableException : CCDCameraException
    {
        public CCDCameraNotAvailableException(string message) : base(message)
        {
            
        }
    }

    /// <summary>
    /// Also sits outside the CCDCameraException hierarchy, so it needs its own catch.
    /// </summary>
    public class CCDCameraAlreadyLockedException : Exception
    {
        public CCDCameraAlreadyLockedException(string message) : base(message)
        {
            
        }
    }
}
