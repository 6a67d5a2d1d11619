/*
 * Crops one image per particle out of a shared RGB image, writes each crop to a PNG in a
 * user-chosen folder, and writes a CSV with one row per saved image. ExportToFile validates the
 * particles, asks for the folder and for overwrite confirmation, then runs the export inside a
 * progress task. getParticleImage turns a particle contour into a margined, clamped crop and
 * computes its pixel size, and createCSVEntry formats that result as strings. ImageAndSize owns
 * the cropped Mat, and the using block in the loop disposes it once the PNG is saved and the row
 * is built.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm.MatHelper;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ImportExport.Export
{
    public static class ExportParticleImages
    {
        public static void ExportToFile(IEnumerable<Particle> aParticles, RgbImageWithCoordinates aImage)
        {
            Logger.LogWithCall($"{aParticles.Count()} Particles");
            // Each file name is built from the particle name, so duplicate names would write to
            // the same PNG; the export stops before any dialog or file write.
            if (aParticles.GroupBy(x => x.Name).ToList().Any(x => x.Count() > 1))
            {
                DialogHelper.ShowWarning("Can't export: Multiple Particles have the same name.");
                return;
            }
            if (aParticles.Any(x => x.BoundingBox is null))
            {
                DialogHelper.ShowWarning("Can't export: There are particles without bounds information.");
                return;
            }

            string targetFolderName = OpenFolderDialog.ShowAndGetFolderName("Save Particle Images to ...");
            if (targetFolderName == null)
            {
                return;
            }

            // The CSV name and the image names are joined directly to the folder string with no
            // separator added, so they rely on whatever ending the folder dialog returns.
            string csvFileName = targetFolderName + "_ElvoTraParticleExportInfo.csv";
            // An existing CSV is taken as the sign of an earlier export; the question is only
            // asked in that case, and declining ends the export without writing anything.
            if (File.Exists(csvFileName) && DialogHelper.ShowOKCancel("Folder already contains Particle Export.\n\nOverwrite all images and csv file here?").IsNoOrCancel())
            {
                return;
            }

            try
            {
                ProgressHelper.ShowRunTask("Exporting ...", () =>
                {
                    var csvEntries = new List<CSVEntry>();
                    foreach (var particle in aParticles)
                    {
                        var ending = ".png";
                        var fileName = targetFolderName + "Particle " + particle.Name + ending;
                        // A particle for which getParticleImage returns null gets neither a PNG
                        // nor a CSV row; the CSV is still written, even if it ends up with no
                        // rows.
                        using (var imageAndSize = getParticleImage(particle.Contour, aImage))
                        {
                            if (imageAndSize == null)
                            {
                                continue;
                            }

                            imageAndSize.Image.SaveImage(fileName);
                            var csvEntry = createCSVEntry(particle, fileName, imageAndSize);
                            csvEntries.Add(csvEntry);
                        }
                    }

                    var csv = CSVSaver.CreateCSVFromData(csvEntries);
                    File.WriteAllText(csvFileName, csv);
                });
                DialogHelper.ShowInformation("Successfully exported.");
            }
            catch (Exception e)
            {
                // Failures inside the progress task arrive here, so the success message is skipped
                // when an exception occurs.
                e.HandleAndShowFileExceptionOrRethrow("Error exporting particle images");
            }
        }

        private static CSVEntry createCSVEntry(Particle aParticle, string aFileName, ImageAndSize aImageAndSize)
        {
            var csvEntry = new CSVEntry();
            // Only the bare file name goes into the CSV, so rows stay valid if the folder is moved
            // together with the images.
            csvEntry.FileName = Path.GetFileName(aFileName);
            csvEntry.PixelSizeMicrons = aImageAndSize.PixelSizeMicrons.ToString(ASCIIImportExportHelper.ImportExportASCIINumberFormat);
            csvEntry.Material = aParticle.FirstSpectrumAndMaterial?.Material?.Name;
            // Without a visual center the three position columns stay null; Material is also null
            // when either the spectrum entry or its material is missing.
            if (aParticle.VisualCenterPoint != null)
            {
                var center = aParticle.VisualCenterPoint;
                csvEntry.CenterPositionX = center.X.ToString(ASCIIImportExportHelper.ImportExportASCIINumberFormat);
                csvEntry.CenterPositionY = center.Y.ToString(ASCIIImportExportHelper.ImportExportASCIINumberFormat);
                csvEntry.CenterPositionZ = center.Z.ToString(ASCIIImportExportHelper.ImportExportASCIINumberFormat);
            }

            return csvEntry;
        }

        // returns null if contour covers too small an area of the source image
        private static ImageAndSize getParticleImage(Contour aContour, RgbImageWithCoordinates aImage)
        {
            // A null contour gives null, as does a crop of 2 pixels or less in either direction;
            // an empty point list makes Min throw instead.
            if (aContour == null)
            {
                return null;
            }

            var trans = aImage.GetTransformation();
            var contourAsPixelCoordinates = aContour.ContourPoints.Select(x => trans.ToPixel(x)).ToArray();
            double minXNonrounded = contourAsPixelCoordinates.Min(x => x.X);
            double minYNonrounded = contourAsPixelCoordinates.Min(x => x.Y);
            double maxXNonrounded = contourAsPixelCoordinates.Max(x => x.X);
            double maxYNonrounded = contourAsPixelCoordinates.Max(x => x.Y);

            double widthNonrounded = maxXNonrounded - minXNonrounded;
            double heightNonrounded = maxYNonrounded - minYNonrounded;

            // The margin is 20% of each extent but at least 10 pixels, split evenly across both
            // sides: a 100-pixel-wide contour gains 10 per side, a 30-pixel one gains 5 per side,
            // because 6 is raised to 10.
            var margin = 0.2;
            var widthMargined = Math.Max(10, widthNonrounded * margin);
            var heightMargined = Math.Max(10, heightNonrounded * margin);

            minXNonrounded -= widthMargined / 2;
            maxXNonrounded += widthMargined / 2;

            minYNonrounded -= heightMargined / 2;
            maxYNonrounded += heightMargined / 2;

            // Casting to int truncates toward zero, and the clamp then keeps the corners inside
            // column and row indexes 0 to Cols-1 and 0 to Rows-1.
            double minX = Math.Max(0, (int)minXNonrounded);
            double minY = Math.Max(0, (int)minYNonrounded);
            double maxX = Math.Min(aImage.RgbMat.Cols - 1, (int)maxXNonrounded);
            double maxY = Math.Min(aImage.RgbMat.Rows - 1, (int)maxYNonrounded);

            var width = (int)maxX - (int)minX;
            var height = (int)maxY - (int)minY;

            if (width <= 2 || height <= 2)
            {
                return null;
            }

            var particleImageRectangle = new Rect((int)minX, (int)minY, width, height);
            // This Mat is a region view on the source image's pixels, and the using block releases
            // that view as soon as the downscaled Mat has been produced.
            using (var rgbMatCopy = new Mat(aImage.RgbMat, particleImageRectangle))
            {
                var rgbMatCopyDownscaled= MatCopy.DownScaleIfNecessary(rgbMatCopy, 1000000);
                var rectangleInRealCoordinates = trans.ToReal(new ImagePixel(minX, minY));
                // The real-world X span of the crop is divided by the width after downscaling, so
                // a crop spanning 500 units at 1000 pixels gives 0.5, and the same crop reduced to
                // 500 pixels gives 1.0.
                var pixelSize = (trans.ToReal(new ImagePixel(maxX, maxY)).X - rectangleInRealCoordinates.X) / rgbMatCopyDownscaled.Width;
                return new ImageAndSize(rgbMatCopyDownscaled, pixelSize);
            }
        }

        /// <summary>
        /// Every field is a string that createCSVEntry has already formatted, so CSVSaver gets no
        /// numbers to format.
        /// </summary>
        private class CSVEntry
        {
            public string FileName;
            public string PixelSizeMicrons;

            public string Material;
            public string CenterPositionX;
            public string CenterPositionY;
            public string CenterPositionZ;
        }
        /// <summary>
        /// Disposing this record disposes its Mat, so callers must finish saving the image before
        /// the using block ends.
        /// </summary>
        private record ImageAndSize(Mat Image, double PixelSizeMicrons) : IDisposable
        {
            public void Dispose()
            {
                Image.Dispose();
            }
        }
    }
}
