using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElvoTra.Base
{
    public static class BitmapHelper
    {
        /// <summary>
        /// Renders a laid-out element at its actual size, e.g. to copy a report to the clipboard.
        /// </summary>
        public static BitmapSource RenderUiToBitmapSource(FrameworkElement aElement)
        {
            var bitmap = new RenderTargetBitmap((int)System.Math.Ceiling(aElement.ActualWidth), (int)System.Math.Ceiling(aElement.ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(aElement);
            return bitmap;
        }

        /// <summary>
        /// Copies a Windows Forms bitmap into a new Bgr24 WriteableBitmap, e.g. a camera frame.
        /// </summary>
        public static WriteableBitmap BitmapToWriteableBitmap(Bitmap aBitmap)
        {
            var rect = new System.Drawing.Rectangle(0, 0, aBitmap.Width, aBitmap.Height);
            var data = aBitmap.LockBits(rect, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            try
            {
                var result = new WriteableBitmap(aBitmap.Width, aBitmap.Height, 96, 96, PixelFormats.Bgr24, null);
                result.WritePixels(new Int32Rect(0, 0, aBitmap.Width, aBitmap.Height), data.Scan0, data.Stride * aBitmap.Height, data.Stride);
                return result;
            }
            finally
            {
                aBitmap.UnlockBits(data);
            }
        }
    }
}
