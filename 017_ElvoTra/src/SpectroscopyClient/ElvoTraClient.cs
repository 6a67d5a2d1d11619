/*
 * Exception types for the client; each builds its message from its constructor argument, except
 * the last, which passes no message.
 */
using System;
using Exception = System.Exception;

namespace ElvoTra.SpectroscopyClient
{
    public class UnexcpectedClientCallResultException : Exception
    {
        /// <summary>
        /// The message uses the runtime type name of o, so a null argument throws
        /// NullReferenceException before this exception is built.
        /// </summary>
        public UnexcpectedClientCallResultException(Object o) : base("Resulting Type " + o.GetType().Name + " not expected.") { }
    }

    public class InvalidGratingIndexException : Exception
    {
        public InvalidGratingIndexException(String message) : base(message) { }
    }

    public class InvalidClientHandleException : Exception
    {
        public InvalidClientHandleException(int aClientHandle) : base(
            $"Client-Handle {aClientHandle} in not known.")
        {
        }
    }

    public class ClientSingletonCleanedUpException : Exception
    {
        public ClientSingletonCleanedUpException() : base()
        {
        }
    }
}
