using System;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.Exceptions
{
    /// <summary>
    /// Raised with a caller-supplied message.
    /// </summary>
    public class ImageExceedsAllowedSizeException : Exception
    {
        public ImageExceedsAllowedSizeException(string message) : base(message) { }
    }
}
