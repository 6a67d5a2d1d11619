/*
 * Exception that carries only a message, raised when neighbouring x values are too close to build
 * a grid.
 */
using System;

namespace ElvoTra.Base
{
    public class SmallestDeltaTooSmallException : Exception
    {
        public SmallestDeltaTooSmallException(string message) : base(message)
        {
        }
    }
}
