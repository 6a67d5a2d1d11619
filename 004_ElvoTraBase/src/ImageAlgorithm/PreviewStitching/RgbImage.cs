/*
 * Wraps a Mat that must be 8-bit three-channel and rejects any other type with ArgumentException.
 * The wrapper takes ownership: Dispose releases the wrapped Mat.
 */
using System;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.PreviewStitching
{
    public class RgbImage : IDisposable
    {
        public Mat Image { get; }

        public RgbImage(Mat aImage)
        {
            if (aImage.Type() != MatType.CV_8UC3)
            {
                throw new ArgumentException("Expected type is RGB");
            }

            Image = aImage;
        }

        public void Dispose()
        {
            Image?.Dispose();
        }
    }
}
