/*
 * Two Mat helpers. One pastes an image into another at an offset, clipping on the right and
 * bottom. The other shrinks an image to a pixel budget while keeping its aspect ratio.
 */
using System;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.MatHelper
{
    public static class MatCopy
    {
        public static void CopyToImageOnPosition(Mat src, Mat dst,PixelIndex dstPosition)
        {
            var width = src.Width;
            var height = src.Height;

            // Clipping example: a source 30 pixels wide pasted at X = 80 into a destination 100
            // wide keeps a width of 20. Only overflow on the right and bottom is trimmed.
            if (dstPosition.X + src.Width > dst.Width)
            {
                width = dst.Width - dstPosition.X;
            }

            if (dstPosition.Y + src.Height > dst.Height)
            {
                height = dst.Height - dstPosition.Y;
            }

            using (var cropBottom = new Mat(src, new Rect(0, 0, width, height)))
            {
                // The ROI has exactly the cropped size, so CopyTo writes into the destination's
                // memory instead of allocating a new buffer for roi.
                using (var roi = new Mat(dst, new Rect(new Point(dstPosition.X, dstPosition.Y), cropBottom.Size())))
                {
                    cropBottom.CopyTo(roi);
                }
            }
        }

        public static Mat DownScaleIfNecessary(this Mat aImage, long aMaxNumberOfpixels)
        {
            long minNumberOfPixel = aImage.Width * aImage.Height;
            if (minNumberOfPixel > aMaxNumberOfpixels)
            {
                // Both axes scale by the square root, so the area scales by the ratio. For
                // example, 4000x3000 with a budget of 3,000,000 gives a scale of 0.5 and a
                // 2000x1500 result.
                var scale = Math.Sqrt((double)aMaxNumberOfpixels / minNumberOfPixel);

                var downScaledImage = new Mat();
                Cv2.Resize(aImage, downScaledImage, new Size(), scale, scale);
                return downScaledImage;
            }

            // Returning a clone means the result is always a new Mat, which the caller can dispose
            // independently of aImage.
            return aImage.Clone();
        }
    }
}
