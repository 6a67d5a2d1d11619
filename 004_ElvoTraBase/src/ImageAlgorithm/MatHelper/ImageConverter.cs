/*
 * Turns an OpenCV Mat into a WPF WriteableBitmap. The caller's bitmap is reused when its pixel
 * format and size already match the Mat, and a new bitmap is created otherwise. All bitmap work
 * runs on the application dispatcher thread.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace ElvoTra.Base.ImageAlgorithm.MatHelper
{
    public static class ImageConverter
    {
        public static WriteableBitmap ConvertToWriteableBitmap(WriteableBitmap container, Mat src)
        {
            WriteableBitmap result = null;

            // A WriteableBitmap belongs to the UI thread, so both the in-place copy and the
            // creation run inside a synchronous Dispatcher.Invoke. The result is read only after
            // that call has returned.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (hasSameFormatAndSize(container, src))
                {
                    WriteableBitmapConverter.ToWriteableBitmap(src, container);
                }
                else
                {
                    // Callers must use the returned bitmap: on this branch it is a new instance,
                    // and the container they passed is left untouched.
                    container = src.ToWriteableBitmap();
                }

                result = container;
            });

            return result;
        }

        /// <summary>
        /// A null container returns false, so the first call always allocates a new bitmap.
        /// </summary>
        public static bool hasSameFormatAndSize(WriteableBitmap writeableBitmapContainer, Mat src)
        {
            if (writeableBitmapContainer is not null && compareFormats(writeableBitmapContainer, src) && src.Width == writeableBitmapContainer.Width
                                                     && src.Height == writeableBitmapContainer.Height)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only three pairs match: Gray8 with CV_8UC1, Bgr24 with CV_8UC3, and Bgra32 with CV_8UC4.
        /// Any other Mat type makes every call allocate a fresh bitmap.
        /// </summary>
        private static bool compareFormats(WriteableBitmap imageBitmapFormat, Mat src)
        {
            if (imageBitmapFormat.Format == PixelFormats.Gray8 && src.Type() == MatType.CV_8UC1)
            {
                return true;
            }

            if (imageBitmapFormat.Format == PixelFormats.Bgr24 && src.Type() == MatType.CV_8UC3)
            {
                return true;
            }

            if (imageBitmapFormat.Format == PixelFormats.Bgra32 && src.Type() == MatType.CV_8UC4)
            {
                return true;
            }

            return false;
        }
    }
}
