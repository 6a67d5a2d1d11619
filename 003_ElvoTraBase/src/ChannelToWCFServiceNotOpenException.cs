using System;

namespace ElvoTra.Base
{
    /// <summary>
    /// Thrown when a call is made through a WCF channel that is not open.
    /// </summary>
    public class ChannelToWCFServiceNotOpenException : Exception
    {
        public ChannelToWCFServiceNotOpenException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
