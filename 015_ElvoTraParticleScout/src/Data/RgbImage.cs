/*
 * Wraps OpenCV matrices as 8-bit three-channel or four-channel images, checking the channel layout
 * at construction. The variants with coordinates pair the matrix with ImageCoordinates and build a
 * pixel-to-real transformation from them. Each wrapper takes the Mat it receives and disposes it
 * in Dispose, so the caller must not dispose or reuse that Mat separately. Clone makes an
 * independent deep copy that needs its own disposal.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.Data
{
    public class RgbImage : IDisposable
    {
        public RgbImage(Mat aRgbImage)
        {
            if (aRgbImage == null) throw new ArgumentNullException(nameof(aRgbImage));
            // Any other layout, e.g. a single-channel CV_8UC1 image, is rejected.
            if (aRgbImage.Type() != MatType.CV_8UC3) throw new ArgumentException("Invalid image type of ImageRgb: " + aRgbImage.GetType() + ", expected Type: " + MatType.CV_8UC3);

            RgbMat = aRgbImage;
        }

        public Mat RgbMat { get; }


        public void Dispose()
        {
            RgbMat.Dispose();
        }

        public RgbImage Clone()
        {
            return new RgbImage(RgbMat.Clone());
        }

        /// <summary>
        /// Width and height are widened to long before multiplying, so 50000 × 50000 gives
        /// 2,500,000,000 instead of overflowing int.
        /// </summary>
        public long GetNumberOfPixel()
        {
            return (long)RgbMat.Width * (long)RgbMat.Height;
        }
    }

    public class RgbaImage : IDisposable
    {
        public RgbaImage(Mat aRgbaImage)
        {
            if (aRgbaImage == null) throw new ArgumentNullException(nameof(aRgbaImage));
            // Four channels are required here, so three-channel data is rejected.
            if (aRgbaImage.Type() != MatType.CV_8UC4) throw new ArgumentException("Invalid image type of RgbaImage: " + aRgbaImage.GetType() + ", expected Type: " + MatType.CV_8UC4);

            RgbaMat = aRgbaImage;
        }

        public Mat RgbaMat { get; }


        public void Dispose()
        {
            RgbaMat.Dispose();
        }

        public RgbaImage Clone()
        {
            return new RgbaImage(RgbaMat.Clone());
        }

        public long GetNumberOfPixel()
        {
            return (long)RgbaMat.Width * (long)RgbaMat.Height;
        }
    }

    public class RgbImageWithCoordinates : IDisposable
    {
        /// <summary>
        /// Null checks come first, so a null Mat gives ArgumentNullException before Type is read.
        /// </summary>
        public RgbImageWithCoordinates(Mat aRgbMat, ImageCoordinates aImageCoordinates)
        {
            RgbMat = aRgbMat ?? throw new ArgumentNullException(nameof(aRgbMat));
            ImageCoordinates = aImageCoordinates ?? throw new ArgumentNullException(nameof(aImageCoordinates));
            if (aRgbMat.Type() != MatType.CV_8UC3)
                throw new ArgumentException("Invalid image type of ImageRgb: " + aRgbMat.GetType() + ", expected Type: " + MatType.CV_8UC3);
        }

        public Mat RgbMat { get; }
        public ImageCoordinates ImageCoordinates { get; }

        public void Dispose()
        {
            RgbMat.Dispose();
        }

        /// <summary>
        /// A new transformator is built on each call from the current pixel size and the
        /// coordinates.
        /// </summary>
        public IPixelRealTransformator GetTransformation()
        {
            return new PixelRealTransformator(RgbMat.Width, RgbMat.Height, ImageCoordinates);
        }

        /// <summary>
        /// Converts through the OpenCvSharp WPF extension into a WriteableBitmap.
        /// </summary>
        public WriteableBitmap ToWriteableBitmap()
        {
            return RgbMat.ToWriteableBitmap();
        }
    }

    public class RgbaImageWithCoordinates : IDisposable
    {
        public RgbaImageWithCoordinates(Mat aRgbaMat, ImageCoordinates aImageCoordinates)
        {
            RgbaMat = aRgbaMat ?? throw new ArgumentNullException(nameof(aRgbaMat));
            ImageCoordinates = aImageCoordinates ?? throw new ArgumentNullException(nameof(aImageCoordinates));
            if (aRgbaMat.Type() != MatType.CV_8UC4)
                throw new ArgumentException("Invalid image type of ImageRgb: " + aRgbaMat.GetType() + ", expected Type: " + MatType.CV_8UC4);
        }

        public Mat RgbaMat { get; }

        public ImageCoordinates ImageCoordinates { get; }


        public IPixelRealTransformator GetTransformation()
        {
            return new PixelRealTransformator(RgbaMat.Width, RgbaMat.Height, ImageCoordinates);
        }

        public void Dispose()
        {
            RgbaMat.Dispose();
        }
    }
}
