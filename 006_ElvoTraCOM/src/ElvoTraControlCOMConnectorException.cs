using System;

namespace ElvoTra.COM
{
    /// <summary>
    /// Thrown when the instrument application cannot be reached or never reports its parameters
    /// ready.
    /// </summary>
    public class ElvoTraControlCOMConnectorException : Exception
    {
        public ElvoTraControlCOMConnectorException(string message) : base(message)
        {
        }
    }
}
