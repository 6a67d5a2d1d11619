/*
 * Exception with a message-only constructor and one that also keeps the underlying failure as
 * InnerException.
 */
using System;

namespace ElvoTra.ParticleScout.Import
{
    public class ImageCoordinatesLoadException : Exception
    {
        public ImageCoordinatesLoadException(string message) : base(message)
        {

        }

        public ImageCoordinatesLoadException(string message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
