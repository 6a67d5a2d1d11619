// Stand-in for the Zeiss.Micro CZI image SDK (not served): an image tile keeps its pixels as
// bytes in the bitmap's own pixel format, and its stage metadata.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zeiss.Micro.Imaging
{
    [Serializable]
    public class SubBlockMetadata
    {
        public double StageXPosition { get; set; }
        public double StageYPosition { get; set; }
        public double FocusPosition { get; set; }
        public double RoiRotation { get; set; }
    }

    [Serializable]
    public class ImageSubBlock
    {
        private byte[] pixels;
        private int stride;
        private string pixelFormat;

        public ImageBounds Bounds { get; } = new ImageBounds();
        public SubBlockMetadata Metadata { get; } = new SubBlockMetadata();

        public void InitializeFromBitmapSource(BitmapSource bitmap)
        {
            stride = (bitmap.PixelWidth * bitmap.Format.BitsPerPixel + 7) / 8;
            pixels = new byte[stride * bitmap.PixelHeight];
            bitmap.CopyPixels(pixels, stride, 0);
            pixelFormat = bitmap.Format.ToString();
            Bounds.SizeX = bitmap.PixelWidth;
            Bounds.SizeY = bitmap.PixelHeight;
        }

        public BitmapSource GetBitmapSource()
        {
            var format = (PixelFormat)new PixelFormatConverter().ConvertFromInvariantString(pixelFormat);
            var bitmap = BitmapSource.Create(Bounds.SizeX, Bounds.SizeY, 96, 96, format, null, pixels, stride);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
