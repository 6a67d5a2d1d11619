/*
 * Exception raised when the project folder or file name is missing.
 */
using System;

namespace ElvoTra.COM
{
    public class NoProjectFilePathException : Exception
    {
        public NoProjectFilePathException(string message) : base(message)
        {
        }
    }
}
