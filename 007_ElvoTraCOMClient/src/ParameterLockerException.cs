/*
 * Defines an exception that only passes its message, and optionally a cause, to System.Exception.
 */
using System;

namespace ElvoTra.COM.Client
{
    public class ParameterLockerException : Exception
    {
        public ParameterLockerException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying exception as InnerException, so its own stack trace is kept.
        /// </summary>
        public ParameterLockerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
