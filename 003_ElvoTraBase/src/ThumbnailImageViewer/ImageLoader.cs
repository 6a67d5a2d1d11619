/*
 * Turns an image file into a frozen WPF bitmap, optionally decoded at thumbnail width and rotated
 * by its EXIF orientation. Missing or unreadable files don't throw. They get a 200 by 200
 * placeholder bitmap with red error text, rendered on the UI thread.
 */
using MetadataExtractor;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElvoTra.Base.ThumbnailImageViewer
{
    public static class ImageLoader
    {
        public static BitmapSource CreateImage(string aFileName, int? aThumbnailWidth = null)
        {
            if (aFileName == null || !File.Exists(aFileName))
            {
                return createTextBlockBitmap("File not found or path too long");
            }
            try
            {
                var result = new BitmapImage();
                result.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file isn't held open
                // afterwards and can be rotated, overwritten or deleted.
                result.CacheOption = BitmapCacheOption.OnLoad;
                if (aThumbnailWidth.HasValue)
                {
                    // Decoding at thumbnail width keeps memory low; with only the width set, the
                    // height follows the aspect ratio.
                    result.DecodePixelWidth = aThumbnailWidth.Value;
                }
                result.UriSource = new Uri(aFileName);

                var exifRotationOrNull = ExifHelper.GetExifRotation(aFileName);
                if (exifRotationOrNull.HasValue)
                {
                    // Rotation must be set between BeginInit and EndInit to take effect.
                    result.Rotation = ExifHelper.GetRotationFromExifValue(exifRotationOrNull.Value);
                }
                result.EndInit();
                // Frozen bitmaps can be used from threads other than their creator, which
                // DetailViewer relies on when loading inside Task.Run.
                result.Freeze();
                return result;

            }
            catch (Exception e)
            {
                Logger.Log("ImageFileEntryToBitmapConverter: Error loading bitmap:\n\n" + "\"" + aFileName + "\".\n\n" + "Exception: " + e.ToString(), LogLevel.Warning);
                return createTextBlockBitmap("Can't open file.\nMaybe Damaged ?");
            }
        }

        private static RenderTargetBitmap createTextBlockBitmap(string aString)
        {
            RenderTargetBitmap bitmap = null;
            // WPF elements must be created on the dispatcher thread, and this method can be
            // reached from a worker thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Border border = new Border()
                {
                    Background = Brushes.White
                };
                Viewbox viewBox = new Viewbox();
                TextBlock textBlock = new TextBlock()
                {
                    Foreground = Brushes.Red,
                    FontSize = 18,
                    Text = aString,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                viewBox.Child = textBlock;
                border.Child = viewBox;
                double width = 200;
                double height = 200;

                bitmap = new RenderTargetBitmap(
                     (int)Math.Ceiling(width), // width
                     (int)Math.Ceiling(height), // height
                     96d, // horizontal DPI
                     96d, // vertical DPI
                     PixelFormats.Pbgra32);
                // The border is not part of any visual tree, so it is measured and arranged by
                // hand before rendering; the Viewbox scales the text to fit the 200 by 200 area.
                border.Measure(new System.Windows.Size(200, 200));
                border.Arrange(new System.Windows.Rect(new System.Windows.Size(200, 200)));

                bitmap.Render(border);
                bitmap.Freeze();
            });
            return bitmap;
        }
    }
}
