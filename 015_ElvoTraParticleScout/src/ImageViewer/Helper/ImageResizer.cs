/*
 * Scales OpenCV images and computes target sizes that keep the aspect ratio. Both size helpers
 * multiply width and height by the square root of a pixel-count ratio, so the area scales by
 * exactly that ratio. CalculateResizedImageSize only shrinks sizes above a limit, while
 * ResizeToRequestedNumberOfPixel scales up or down to the requested count.
 */
using System;
using OpenCvSharp;

namespace ElvoTra.ParticleScout.ImageViewer.Helper
{
    public static class ImageResizer
    {
        public static Mat Resize(Mat image, Size newSize)
        {
            Mat resized = new Mat();
            Cv2.Resize(image, resized, newSize);
            return resized;
        }

        public static Size CalculateResizedImageSize(Size originalSize, int maxImageSizeInPixel)
        {
            double originalPixel = (double) originalSize.Width * originalSize.Height;

            if (originalPixel > maxImageSizeInPixel)
            {
                // For example, 4000x3000 (12 million pixels) with a limit of 3 million gives a
                // factor of sqrt(0.25) = 0.5, which yields 2000x1500.
                double scaleFactor = Math.Sqrt(maxImageSizeInPixel / originalPixel);
                return new Size(originalSize.Width * scaleFactor, originalSize.Height * scaleFactor);
            } 
            
            return originalSize;
        }

        public static Size ResizeToRequestedNumberOfPixel(Size originalSize, int requestedNumberOfPixel)
        {
            long originalPixel = (long) originalSize.Width * (long) originalSize.Height;
            double scaleFactor = Math.Sqrt((double) requestedNumberOfPixel/ (double) originalPixel);

            return new Size(originalSize.Width * scaleFactor, originalSize.Height * scaleFactor);
        }
    }

}
