// Replacement for OpenCvSharp.Extensions.BitmapConverter (the package is not served):
// copies a System.Drawing.Bitmap into a Mat, with only the members that the suite calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        /// <summary>Copies 8-bit gray/indexed, 24-bit BGR and 32-bit BGRA bitmaps; other formats are drawn as 32-bit first.</summary>
        public static Mat ToMat(this Bitmap src)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            switch (src.PixelFormat)
            {
                case PixelFormat.Format8bppIndexed: return copy(src, MatType.CV_8UC1, 1);
                case PixelFormat.Format24bppRgb: return copy(src, MatType.CV_8UC3, 3);
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppRgb: return copy(src, MatType.CV_8UC4, 4);
            }
            // Pixel formats not listed above are redrawn onto a 32-bit ARGB bitmap and come back
            // as CV_8UC4. OpenCvSharp's converter instead throws for a pixel format it does not
            // convert.
            using (var argb = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(argb))
                    g.DrawImage(src, 0, 0, src.Width, src.Height);
                return copy(argb, MatType.CV_8UC4, 4);
            }
        }

        private static Mat copy(Bitmap src, MatType type, int bytesPerPixel)
        {
            var mat = new Mat(src.Height, src.Width, type);
            var data = src.LockBits(new Rectangle(0, 0, src.Width, src.Height), ImageLockMode.ReadOnly, src.PixelFormat);
            try
            {
                var row = new byte[src.Width * bytesPerPixel];
                for (int y = 0; y < src.Height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    System.Runtime.InteropServices.Marshal.Copy(row, 0, mat.Ptr(y), row.Length);
                }
            }
            finally
            {
                src.UnlockBits(data);
            }
            return mat;
        }
    }
}
