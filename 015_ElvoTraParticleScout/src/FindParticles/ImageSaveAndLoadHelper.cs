/*
 * Moves images and masks between the application and the disk or clipboard. An image is put on the
 * clipboard by writing it, downscaled if needed, into a temporary wip file with a micron-based
 * viewport, then placing a tagged path string on the clipboard. Saving to a file offers bmp only
 * when the pixel count allows it, and writes a text file with the image coordinates next to the
 * image. Loading reads a bmp or png as a grayscale mask and rejects it when its size differs from
 * the expected one; a shared settings object remembers the last directory for all dialogs.
 */
using System;
using System.Globalization;
using System.IO;
using OpenCvSharp;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm;
using ElvoTra.Base.ImageAlgorithm.MatHelper;
using ElvoTra.Base.Persistence.WipFileWriter;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.FindParticles
{
    internal static class ImageSaveAndLoadHelper
    {
        public static void SaveImageToClipboardAsWip(RgbImageWithCoordinates aImage)
        {
            // The path is chosen before the task runs, so the same path can be put on the
            // clipboard afterwards.
            string wipFilePath = FileHelper.GetElvoTraTempFileName(".wip");

            ProgressHelper.ShowRunTask("Export Image to Clipboard", () =>
            {
                var wipCreator = new WipFileWriter(wipFilePath);
                // The scale is computed from this possibly downscaled size, so microns per pixel
                // still match the pixels actually written.
                using (var matForViewer = aImage.RgbMat.DownScaleIfNecessary(64000000))
                {
                    var vp3d = createElvoTraViewPort3D(aImage.ImageCoordinates, matForViewer.Width, matForViewer.Height);
                    int transformationID = wipCreator.AddSpaceTransformation("Transformation", vp3d, null, null);
                    int[] ii = matForViewer.MatBitmapToLinearIntegerArray();
                    var bitmapObject = new ElvoTraBitmapObject("ParticleScout Image", ii, matForViewer.Width, matForViewer.Height, transformationID);
                    wipCreator.AddBitmap(bitmapObject);
                }
                wipCreator.CloseProject(true);
                wipCreator.Dispose();
            });

            // The clipboard text is the tag followed by the temp file path; the success message
            // appears only when the helper returns true.
            if (ClipboardHelper.SetTextOrShowException("[ElvoTraWIPFile]" + wipFilePath))
            {
                DialogHelper.ShowInformation("Bitmap successfully copied to clipboard.\nYou can now paste the data into ElvoTra Project or ElvoTra Control using the project manager.");
            }
        }

        private static ElvoTraViewPort3D createElvoTraViewPort3D(ImageCoordinates imageCoordinates, int widthInPixel, int heightInPixel)
        {
            // Scale is microns per pixel, e.g. 2000 µm over 1000 px gives 2; Y is negated, so
            // image rows going down map to decreasing real Y from the top-left corner.
            var scale = new Scale3D((float)imageCoordinates.WidthInMicrons / widthInPixel, -(float)imageCoordinates.HeightInMicrons / heightInPixel, 1);
            // Only the third rotation angle is set, taken from the image rotation.
            var angles = RotationAngles.FromRad(0, 0, imageCoordinates.RotationInRad);

            // Pixel origin (0,0,0) is anchored at the real top-left corner of the image.
            return new ElvoTraViewPort3D(scale, angles, new PixelPositionXYZ(0, 0, 0),
                new RealPositionXYZ(imageCoordinates.TopLeft.X, imageCoordinates.TopLeft.Y, imageCoordinates.TopLeft.Z));
        }

        public static void SaveImageToFile(RgbImageWithCoordinates image, SaveLoadSettings aSettings)
        {
            string filter;

            if (isImageToBigForFileFormatBmp(image.RgbMat))
            {
                DialogHelper.ShowInformation("Image can only be saved as \"png\". Saving big images in this file format can take several minutes.");
                filter = aSettings.FileFilterPng;
            }
            else
            {
                filter = aSettings.FileFilterBmp + "|" + aSettings.FileFilterPng;
            }

            var fileName = SaveFileDialog.ShowAndGetFileNameOrNull("Save Mask", filter, aSettings.LastDirectoryOrNull);
            if (fileName != null)
            {
                // The chosen directory is remembered for the next save or load dialog.
                aSettings.LastDirectoryOrNull = Path.GetDirectoryName(fileName);

                try
                {
                    ProgressHelper.ShowRunTask("Save Image to file", () =>
                    {
                        image.RgbMat.SaveImage(fileName);
                        // The coordinates go to a .txt file with the same base name in the same
                        // folder, e.g. image.png gets image.txt beside it.
                        saveTransformationToFile(Path.GetDirectoryName(fileName) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileName) + ".txt", image.ImageCoordinates);
                    });
                }
                catch (Exception ex)
                {
                    // Errors from either write end up here and go to the file exception handler
                    // with this message.
                    FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(ex, "Error saving image to file");
                }
            }
        }

        private static void saveTransformationToFile(string aFileName, ImageCoordinates aCoordinates)
        {
            // Invariant culture keeps a dot as the decimal separator whatever the system locale;
            // lines are separated by a newline, with none after the rotation.
            var content = "";
            var topLeft = aCoordinates.TopLeft;
            var width = aCoordinates.WidthInMicrons;
            var height = aCoordinates.HeightInMicrons;
            var rotationInRad = aCoordinates.RotationInRad;
            content += "Width: " + width.ToString(CultureInfo.InvariantCulture) + "\n";
            content += "Height: " + height.ToString(CultureInfo.InvariantCulture) + "\n";
            content += "X: " + topLeft.X.ToString(CultureInfo.InvariantCulture) + "\n";
            content += "Y: " + topLeft.Y.ToString(CultureInfo.InvariantCulture) + "\n";
            content += "Z: " + topLeft.Z.ToString(CultureInfo.InvariantCulture) + "\n";
            content += "Rotation: " + rotationInRad.ToString(CultureInfo.InvariantCulture);
            System.IO.File.WriteAllText(aFileName, content);
        }

        private static bool isImageToBigForFileFormatBmp(Mat img)
        {
            // The Int64 cast keeps the product from overflowing int; e.g. 30000 x 30000 =
            // 900,000,000 is not below Int32.MaxValue / 3 = 715,827,882, so only png is offered.
            if (img.Width * (Int64)img.Height < Int32.MaxValue / 3)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static ImageMask LoadMaskFromFileOrNull(Size expectedImageSize, SaveLoadSettings aSettings)
        {
            var fileName = OpenFileDialog.ShowAndGetFileNameOrNull("Open File", "Image file|*.bmp;*.png", aSettings.LastDirectoryOrNull);

            if (fileName != null)
            {
                aSettings.LastDirectoryOrNull = Path.GetDirectoryName(fileName);

                try
                {
                    var mask = loadMask(fileName);
                    // A mask whose width or height differs from the expected image size is
                    // rejected with a warning and null.
                    if (mask.Value.Width != expectedImageSize.Width || mask.Value.Height != expectedImageSize.Height)
                    {
                        DialogHelper.ShowWarning("Unable to load Mask. The Mask has not the expected Size of " + expectedImageSize.Width + "x" + expectedImageSize.Height);
                        return null;
                    }
                    return mask;
                }
                catch (Exception ex)
                {
                    // When the handler returns, the method falls through and returns null.
                    FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(ex, "Error loading mask");
                }
            }
            return null;
        }

        private static ImageMask loadMask(string fileName)
        {
            //http://stackoverflow.com/questions/11475029/opencv-error-assertion-failed-when-loading-an-indexed-png-file
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var pngSerial = Mat.FromStream(stream, ImreadModes.AnyColor))
            //Convert to grayscale
            {
                // dest is a new Mat owned by the returned mask; the using blocks dispose only the
                // stream and the decoded image, and FileShare.ReadWrite lets the file open while
                // another handle has it open for writing.
                var dest = new Mat();
                // Single-channel images are copied as they are; images with more channels are
                // converted to gray with RGB2GRAY.
                if (pngSerial.Channels() == 1)
                {
                    pngSerial.CopyTo(dest);
                }
                else
                {
                    Cv2.CvtColor(pngSerial, dest, ColorConversionCodes.RGB2GRAY);
                }
                return new ImageMask(dest);
            }
        }
    }
}
