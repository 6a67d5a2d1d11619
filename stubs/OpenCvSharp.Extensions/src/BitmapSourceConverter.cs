// Replacement for OpenCvSharp.Extensions.BitmapSourceConverter and WriteableBitmapConverter (the package is
// not served): copies between a Mat and a WPF BitmapSource / WriteableBitmap, with only the members that the suite calls.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenCvSharp.Extensions
{
    public static class BitmapSourceConverter
    {
        /// <summary>Gray8/Indexed8 give CV_8UC1, Gray16 CV_16UC1, Bgr24 CV_8UC3, Bgra32/Bgr32/Pbgra32 CV_8UC4; other formats are converted to Bgra32 first.</summary>
        public static Mat ToMat(this BitmapSource src)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            MatType type;
            var format = src.Format;
            // Formats not listed here are converted to Bgra32 and come back as CV_8UC4.
            // Gray32Float is one of them, so a bitmap that ToWriteableBitmap wrote from a CV_32FC1
            // Mat returns as CV_8UC4. OpenCvSharp would give CV_32FC1 for it.
            if (format == PixelFormats.Gray8 || format == PixelFormats.Indexed8) type = MatType.CV_8UC1;
            else if (format == PixelFormats.Gray16) type = MatType.CV_16UC1;
            else if (format == PixelFormats.Bgr24) type = MatType.CV_8UC3;
            else if (format == PixelFormats.Bgra32 || format == PixelFormats.Bgr32 || format == PixelFormats.Pbgra32) type = MatType.CV_8UC4;
            else return ToMat(new FormatConvertedBitmap(src, PixelFormats.Bgra32, null, 0));

            var mat = new Mat(src.PixelHeight, src.PixelWidth, type);
            int stride = (int)mat.Step();
            src.CopyPixels(Int32Rect.Empty, mat.Data, stride * mat.Rows, stride);
            return mat;
        }

        public static BitmapSource ToBitmapSource(this Mat src)
        {
            return WriteableBitmapConverter.ToWriteableBitmap(src);
        }
    }

    public static class WriteableBitmapConverter
    {
        public static WriteableBitmap ToWriteableBitmap(this Mat src)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            var bitmap = new WriteableBitmap(src.Width, src.Height, 96, 96, formatOf(src.Type()), null);
            ToWriteableBitmap(src, bitmap);
            return bitmap;
        }

        /// <summary>Copies the Mat into a bitmap of the same size and matching format.</summary>
        public static void ToWriteableBitmap(this Mat src, WriteableBitmap dst)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            if (dst == null)
                throw new ArgumentNullException(nameof(dst));
            if (src.Width != dst.PixelWidth || src.Height != dst.PixelHeight || formatOf(src.Type()) != dst.Format)
                throw new ArgumentException("The bitmap's size or format does not match the Mat.");
            using (var continuous = src.IsContinuous() ? null : src.Clone())
            {
                var mat = continuous ?? src;
                int stride = (int)mat.Step();
                dst.WritePixels(new Int32Rect(0, 0, mat.Width, mat.Height), mat.Data, stride * mat.Rows, stride);
            }
        }

        private static PixelFormat formatOf(MatType type)
        {
            if (type == MatType.CV_8UC1) return PixelFormats.Gray8;
            if (type == MatType.CV_16UC1) return PixelFormats.Gray16;
            if (type == MatType.CV_32FC1) return PixelFormats.Gray32Float;
            if (type == MatType.CV_8UC3) return PixelFormats.Bgr24;
            if (type == MatType.CV_8UC4) return PixelFormats.Bgra32;
            throw new ArgumentException("Unsupported Mat type " + type);
        }
    }
}
