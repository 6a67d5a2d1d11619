using System;

namespace ElvoTra.SpectroscopyClient
{
    /// <summary>
    /// Base exception for camera state errors in this client, such as not being locked or an
    /// acquisition already running.
    /// </summary>
    public class CCDCameraException : Exception
    {
        public CCDCameraException(string message) : base(message)
        {
        }
    }
}
