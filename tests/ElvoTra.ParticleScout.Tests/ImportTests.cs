/*
 * Tests three loaders: an image with a text file of coordinates, a big stitching written tile by
 * tile with StitchingImagesToFile, and an ASCII particle table with its spectra file. The two
 * image loaders are private static methods reached through callInside. Each test works in its own
 * temp directory, which Dispose deletes with its contents.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm.ImageStitching;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Import;
using ElvoTra.ParticleScout.ImportExport.Import;
using OpenCvSharp;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    // The public loaders show a progress window, which ElvoTra.Base refuses in unit tests: the image
    // loaders are called at the step that they run inside it.
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// Each test instance creates a new directory, since xUnit builds an instance for every
        /// test.
        /// </summary>
        private readonly string directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(directory, true);

        /// <summary>
        /// Looks up a non-public static method by name and invokes it with no instance. An
        /// exception thrown inside it reaches the test wrapped in a TargetInvocationException.
        /// </summary>
        private static T callInside<T>(Type aType, string aMethod, params object[] aArguments) =>
            (T)aType.GetMethod(aMethod, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, aArguments);

        [Fact]
        public void ImageLoadsWithTheCoordinatesOfItsTextFile()
        {
            var imageFile = Path.Combine(directory, "overview.png");
            using (var image = FindParticlesTests.CreateImageWithBlobs())
                Cv2.ImWrite(imageFile, image.RgbMat);
            // The text file shares the image's base name and holds one key and value per line,
            // with Z and rotation set to the values the asserts check.
            File.WriteAllLines(Path.Combine(directory, "overview.txt"), new[] { "Width 400", "Height 200", "X 1000.5", "Y 2000", "Z -3", "Rotation 0.1" });

            var loaded = callInside<LoadedImage>(typeof(ImageWithCoordinatesLoader), "loadImageWithCoordinates", imageFile);

            // The pixel size comes from the written PNG: 200 x 100.
            Assert.Equal(new Size(200, 100), loaded.ImageRgb.RgbMat.Size());
            Assert.Equal(400, loaded.CoordinatesOrNull.WidthInMicrons);
            Assert.Equal(new RealPositionMicrons(1000.5, 2000, -3), loaded.CoordinatesOrNull.TopLeft);
            Assert.Equal(0.1, loaded.CoordinatesOrNull.RotationInRad);
        }

        [Fact]
        public void BigStitchingLoadsAsOneImageWithItsCoordinates()
        {
            // The stitching is 40 x 20 pixels covering 400 x 200 µm, built from two 20 x 20 tiles
            // of 200 x 200 µm each.
            var parameter = new StitchingParameter
            {
                StitchingImageSize = new ImageSizePixelAndMicronsVM(new ImageSizePixel(40, 20), new ImageSizeMicrons(400, 200)),
                SingleImageSize = new ImageSizePixelAndMicronsVM(new ImageSizePixel(20, 20), new ImageSizeMicrons(200, 200)),
                TopLeft = new RealPositionXY(-100, 50),
                GlobalCenter = new RealPositionXYZ(100, -50, 7),
            };
            var toFile = new StitchingImagesToFile(parameter);
            // OpenCV stores BGR, so Scalar(0, 0, 255) is red and Scalar(255, 0, 0) is blue.
            using (var red = new Mat(20, 20, MatType.CV_8UC3, new Scalar(0, 0, 255)))
            using (var blue = new Mat(20, 20, MatType.CV_8UC3, new Scalar(255, 0, 0)))
            {
                toFile.AddImage(red, new PixelIndex(0, 0));
                // Pixel index (20, 0) puts the blue tile to the right of the red one.
                toFile.AddImage(blue, new PixelIndex(20, 0));
            }
            // This is the XML describing the stitching, and its whole folder is removed in
            // finally.
            var xmlFile = toFile.GetTransformationFileName();
            try
            {
                var loaded = callInside<StitchingImageLoader.LoadedStitchingImage>(typeof(StitchingImageLoader), "loadStitchingImage", xmlFile, null, CancellationToken.None);

                Assert.Equal(new Size(40, 20), loaded.ImageRGB.RgbMat.Size());
                // Row 10, column 35 lies in the right-hand tile, so it must be blue.
                Assert.Equal(new Vec3b(255, 0, 0), loaded.ImageRGB.RgbMat.At<Vec3b>(10, 35));
                Assert.Equal(400, loaded.Coordinates.WidthInMicrons);
                // X and Y come from TopLeft, and Z 7 comes from GlobalCenter.
                Assert.Equal(new RealPositionMicrons(-100, 50, 7), loaded.Coordinates.TopLeft);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(xmlFile), true);
            }
        }

        [Fact]
        public void AsciiParticlesLoadWithTheSpectraOfTheirSpectraFile()
        {
            var file = Path.Combine(directory, "particles.txt");
            // The table is tab-separated with the header row first, and "n/a" is not a number.
            File.WriteAllLines(file, new[] { "Name\tArea\tFeret Max", "A\t12.5\t3", "B\t7\tn/a" });
            // The spectra file is named after the table plus "_Spectra". Its first row holds the X
            // values, and each later row holds a particle name followed by its Y values.
            File.WriteAllLines(Path.Combine(directory, "particles_Spectra.txt"), new[] { "500\t1000\t1500", "A\t1\t2\t3", "B\t4\t5\t6" });

            var project = ImportFromASCII.Import(file);

            Assert.Equal(new[] { "A", "B" }, project.ParticleList.Select(x => x.Name));
            Assert.Equal(12.5, project.ParticleList[0].Properties.GetPropertyOrNull("Area").Value);
            // A cell that is no number leaves the property out.
            Assert.Null(project.ParticleList[1].Properties.GetPropertyOrNull("Feret Max"));
            // B's spectrum is matched by its name, from the row "B 4 5 6".
            var spectrum = project.ParticleList[1].FirstSpectrumAndMaterial.Spectrum;
            Assert.Equal(new[] { 4f, 5f, 6f }, spectrum.YData);
            // The X values are read as wavenumbers and turned into nanometres with a 532 nm
            // excitation, and 1000 is the second X value.
            Assert.Equal(WavenumberConverter.WavenumberToNanometer(1000, 532), spectrum.XDataNanometer[1], 6);
        }
    }
}
