/*
 * Builds a stitched image from the given file by calling the stitching library on a worker thread
 * inside a cancellable progress display. It then converts the resulting image, optional mask and
 * coordinates into ParticleScout types. LoadImageWithProgress returns null when no result was
 * assigned, for example after a coordinates or file error was shown. Unlike LoadedImage,
 * LoadedStitchingImage requires coordinates.
 */
using OpenCvSharp;
using System;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm.ImageStitching;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Import
{
    public static class StitchingImageLoader
    {
        public class LoadedStitchingImage
        {
            public LoadedStitchingImage(RgbImage aImage, ImageCoordinates aCoordinates, ImageMask? aExclusionMaskOrNull)
            {
                ImageRGB = aImage ?? throw new ArgumentNullException(nameof(aImage));
                Coordinates = aCoordinates ?? throw new ArgumentNullException(nameof(aCoordinates));
                ExclusionMaskOrNull = aExclusionMaskOrNull;
            }
            public RgbImage ImageRGB { get; }
            public ImageCoordinates Coordinates { get; }
            public ImageMask? ExclusionMaskOrNull { get; }
        }

        public static LoadedStitchingImage? LoadImageWithProgress(string aFileName)
        {
            Logger.LogWithCall($"aFileName = {aFileName}");
            LoadedStitchingImage? aLoadedData = null;
            ProgressHelper.Show("Loading Images and creating Stitching Image", async progress =>
            {
                // The token from the progress display's cancellation source goes to the stitching
                // call together with the percentage reporter. This lets the user abort a long load
                // and see its progress.
                var cts = progress.GetOrCreateCTS();
                var token = cts.Token;

                try
                {
                    // The result is assigned inside the callback, so aLoadedData stays null if an
                    // exception is caught.
                    aLoadedData = await Task.Run(() => loadStitchingImage(aFileName, progress.Percentage, token));
                }
                catch (ImageCoordinatesLoadException ex)
                {
                    DialogHelper.ShowWarning("Could not load transformation: " + ex.Message, "ElvoTra Warning", ex.ToString());
                }
                catch (Exception ex)
                {
                    FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(ex, "Could not load image");
                }

            });
            return aLoadedData;
        }

        private static LoadedStitchingImage loadStitchingImage(string transformationFileName, IProgress<IProgressReportPercentage> aProgress, CancellationToken ct)
        {
            // The file name passed to LoadImageWithProgress is forwarded unchanged to
            // LoadFromDirectory.
            var results = ImageStitchingFromFile.LoadFromDirectory(transformationFileName, aProgress, ct);

            ImageMask? imageMask = null;
            if (results.MaskOrNull != null)
            {
                // A mask is wrapped only when the stitching result has one; otherwise the
                // exclusion mask stays null.
                imageMask = new ImageMask(results.MaskOrNull);
            }

            var image = new RgbImage(results.Image);
            // Width, height, the top-left X, Y and Z, and rotation are copied one field at a time
            // from the stitching result into ParticleScout's own coordinates type.
            var imageCoordinates = new ImageCoordinates(results.Coordinates.Width, results.Coordinates.Height, new RealPositionMicrons(results.Coordinates.TopLeftPosition.X, results.Coordinates.TopLeftPosition.Y, results.Coordinates.TopLeftPosition.Z), results.Coordinates.Rotation);
            return new LoadedStitchingImage(image, imageCoordinates, imageMask);
        }
    }


}
