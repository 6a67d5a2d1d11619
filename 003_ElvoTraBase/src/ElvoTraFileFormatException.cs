using System;

namespace ElvoTra.Base
{
    /// <summary>
    /// Thrown when a file's content is not in the expected format.
    /// </summary>
    public class ElvoTraFileFormatException : Exception
    {
        public ElvoTraFileFormatException(string message) : base(message)
        {
        }
    }
}
