/*
 * Loads one or more images into LoadedImage objects, each with an optional coordinates text file
 * of the same base name in the same folder. LoadImagesWithProgress asks the user for files when
 * none are passed. It then loads each file in turn on a worker thread inside a progress display
 * and appends the results in input order. A coordinates or file error ends the loop and shows a
 * message, but images loaded before it are still returned. LoadedImage bundles the RGB image, the
 * optional coordinates, the coordinates file name for messages and an exclusion mask, which this
 * loader always sets to null.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;


namespace ElvoTra.ParticleScout.Import
{
    public class ImageWithCoordinatesLoader
    {
        private readonly ImageFileNameSelector imageFileNameSelector = new ImageFileNameSelector();

        public List<LoadedImage> LoadImagesWithProgress(IEnumerable<string>? aFileNames = null)
        {
            Logger.LogWithCall();
            if (aFileNames == null)
            {
                // A cancelled dialog returns an empty list rather than null, so callers can
                // iterate without a check.
                aFileNames = imageFileNameSelector.GetFileNamesOrNull();
                if (aFileNames == null)
                    return new List<LoadedImage>();


            }
            var aLoadedImages = new List<LoadedImage>();
            ProgressHelper.ShowCatchOCE("Loading Image(s)", async p =>
            {

                try
                {
                    foreach (var aFileName in aFileNames)
                    {
                        // Each load is awaited before the next one starts, so only one image is
                        // decoded at a time.
                        var aLoadedImage = await Task.Run(() => loadImageWithCoordinates(aFileName));
                        aLoadedImages.Add(aLoadedImage);
                    }
                    
                }
                catch (ImageCoordinatesLoadException ex)
                {
                    DialogHelper.ShowWarning("Could not load Image Coordinates: " + ex.Message, "ElvoTra Warning", ex.ToString());
                }
                catch (Exception ex)
                {
                    FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(ex, "Could not load image");
                }
            });
            return aLoadedImages;
        }

        private static LoadedImage loadImageWithCoordinates(string aImageFileName)
        {
            if (!File.Exists(aImageFileName))
                throw new FileNotFoundException("Image File not found", aImageFileName);

            var imageMat = ImageLoader.LoadFromFile(aImageFileName);
            // ConvertToRgb may dispose the decoded Mat and return a new one, so only the returned
            // Mat may be used from here on.
            imageMat = MatConverter.ConvertToRgb(imageMat);
            var imageRgb = new RgbImage(imageMat);
            var transformationFileName = getImageCoordinatesFileNameFromImageFileName(aImageFileName);
            try
            {
                ImageCoordinates? coordinates = null;
                // A missing coordinates file is not an error; the image is returned with null
                // coordinates.
                if (File.Exists(transformationFileName))
                {
                    coordinates = ImageCoordinatesLoader.LoadImageCoordinatesFromFile(transformationFileName);
                }



                // The coordinates file name is kept even when that file does not exist, so later
                // messages can name the file that was expected.
                return new LoadedImage(imageRgb, coordinates, transformationFileName, null);
            }
            catch
            {
                // If the coordinates file exists but cannot be parsed, no LoadedImage takes
                // ownership of the Mat. It is therefore disposed here before the exception is
                // passed on.
                imageMat.Dispose();
                throw;
            }
        }

        private static string getImageCoordinatesFileNameFromImageFileName(string fileName)
        {
            // For example, "C:\img\a.png" maps to "C:\img\a.txt".
            string name = Path.GetFileNameWithoutExtension(fileName) + ".txt";
            return Path.GetDirectoryName(fileName) + Path.DirectorySeparatorChar + name;
        }
    }

    public class LoadedImage
    {
        public LoadedImage(RgbImage aImageRgb, ImageCoordinates? aImageCoordinatesOrNull, string? aImageCoordinatesFileNameForErrorMessage, ImageMask? aExclusionMaskOrNull)
        {
            ImageRgb = aImageRgb ?? throw new ArgumentNullException(nameof(aImageRgb));
            CoordinatesOrNull = aImageCoordinatesOrNull;
            ImageCoordinatesFileNameForErrorMessage = aImageCoordinatesFileNameForErrorMessage;
            ExclusionMaskOrNull = aExclusionMaskOrNull;
        }

        public RgbImage ImageRgb { get; }
        public ImageMask? ExclusionMaskOrNull { get; }
        public ImageCoordinates? CoordinatesOrNull { get; }
        public string? ImageCoordinatesFileNameForErrorMessage { get; }
    }
}
