using System;


namespace ElvoTra.Base.ImageAlgorithm.Watershed.Exceptions
{
    /// <summary>
    /// Thrown when an image has more pixels than fit in an int.
    /// Raised with a caller-supplied message.
    /// </summary>
    public class ImageExceedsAllowedSizeException : Exception
    {
        public ImageExceedsAllowedSizeException(string message) : base(message)
        {

        }
    }
}
