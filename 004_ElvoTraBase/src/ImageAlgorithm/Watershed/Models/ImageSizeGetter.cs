/*
 * Computes an image's pixel count as an int for use as an array length and loop bound, and throws
 * ImageExceedsAllowedSizeException when the count would not fit.
 */
using ElvoTra.Base.ImageAlgorithm.Watershed.Exceptions;
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.Models
{
    public static class ImageSizeGetter
    {
        public static int GetNumberOfPixelAsIntOrThrow(Size imageSize)
        {
            long numberOfPixel = calculateNumberOfPixel(imageSize);
            throwExceptionIfLargerThanIntMax(numberOfPixel);
            return (int)numberOfPixel;
        }

        private static long calculateNumberOfPixel(Size imageSize)
        {
            // The multiplication is done in long so large sizes do not wrap: 50000 x 50000 gives
            // 2,500,000,000, which exceeds int.MaxValue and makes the caller throw.
            return (long)imageSize.Width * (long)imageSize.Height;
        }

        private static void throwExceptionIfLargerThanIntMax(long amountOfImagePixels)
        {
            if(amountOfImagePixels > int.MaxValue)
            {
                throw new ImageExceedsAllowedSizeException("Amount of pixels exceeds the maximum. Amount of pixels > " + int.MaxValue);
            }
        }
    }
}
