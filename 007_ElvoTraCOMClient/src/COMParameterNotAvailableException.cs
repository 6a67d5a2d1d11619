using System;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.COM.Client
{
    public class COMParameterNotAvailableException : System.Exception
    {
        /// <summary>
        /// This exception has to be spezialised here instead of being defined by ElvoTra.COM so that the server is not able to throw it. This is an exception of the client.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public COMParameterNotAvailableException(string parameter)
            : base(parameter)
        {
        }

        /// <summary>
        /// Keeps the underlying error as InnerException, while the parameter string becomes Message
        /// unchanged, as in the single-argument constructor.
        /// </summary>
        public COMParameterNotAvailableException(string parameter, Exception innerException)
            : base(parameter, innerException)
        {
        }
    }
}
