using System;

namespace ElvoTra.COM
{
    /// <summary>
    /// Thrown when a component lock or unlock is requested in the wrong state.
    /// </summary>
    public class ElvoTraControlLockException : Exception
    {
        public ElvoTraControlLockException(string message) : base(message)
        {
        }
    }
}
