/*
 * Checks three particle exports on the sample project: the CSV table text, an SPC file read back
 * through ElvoTra.Base's own reader, and the crop of the image around one particle's contour. The
 * last two are reached by reflection. Each test that writes a file writes it to a temp path that
 * Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ElvoTra.Base.Persistence.SpectrumImporter;
using ElvoTra.ParticleScout.ImportExport.Export;
using OpenCvSharp;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own path. File.Delete in
        /// Dispose does nothing for the CSV test, which never writes the file.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public void Dispose() => File.Delete(file);

        [Fact]
        public void CsvHoldsOneRowPerParticleWithItsProperties()
        {
            var particles = ProjectPersistenceTests.CreateProject().ParticleList;
            // The file dialog needs WPF; the table is what ExportToFile writes.
            var lines = ExportParticlesCSV.CreateCSV(particles).Split('\n');
            Assert.Equal("Name;Material;X [µm];Y [µm];Z [µm];Area [µm²]", lines[0]);
            // Particle "1" gives material PE, centre (2, 3, 0) and area 42.5.
            Assert.Equal("1;PE;2;3;0;42.5", lines[1]);
            // Particle "2", built with only an area, leaves the material and position cells empty.
            Assert.Equal("2;;;;;7", lines[2]);
        }

        [Fact]
        public void SpcHoldsTheSpectraOfTheParticlesWithSpectra()
        {
            var particles = ProjectPersistenceTests.CreateProject().ParticleList;
            // Only particle "1" has a spectrum, so the file must hold exactly one.
            ExportParticlesSPC.Export(file, particles, SPCExporter.SpectralXUnit.Nanometer);

            // ElvoTra.Base reads SPC files only behind its progress window: its reader is called directly.
            var importer = typeof(SPCExporter).Assembly.GetType("ElvoTra.Base.Persistence.SpectrumImporter.SPCImporter");
            var spectra = (ImportedSpectrum[])importer.GetMethod("Import", new[] { typeof(string) }).Invoke(null, new object[] { file });
            var spectrum = spectra.Single();
            Assert.Equal(new[] { 1f, 5f, 2f, 4f }, spectrum.YData);
            // 541.0 is the second X value given to the saved spectrum, compared to three decimals.
            Assert.Equal(541.0, spectrum.XDataNanometer[1], 3);
        }

        [Fact]
        public void ParticleImageIsTheImageAroundTheParticleContour()
        {
            using var image = FindParticlesTests.CreateImageWithBlobs();
            var particle = ProjectPersistenceTests.CreateProject().ParticleList[0];
            // In pixels of the blob image (origin 1000, 2000 µm, 2 µm per pixel, Y growing
            // downwards), X 1040 gives (1040 − 1000) / 2 = 20 and Y 1960 gives (2000 − 1960) / 2 =
            // 20. The contour is the rectangle from (20, 20) to (41, 30).
            particle.Contour = new ElvoTra.ParticleScout.Data.Contour(new[] { (1040, 1960), (1082, 1960), (1082, 1940), (1040, 1940) }.Select(p => new ElvoTra.ParticleScout.Data.RealPositionMicrons(p.Item1, p.Item2, 0)).ToList());

            // The export itself asks for a folder and shows its progress window; the cropping step is called directly.
            var imageAndSize = typeof(ExportParticleImages).GetMethod("getParticleImage", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { particle.Contour, image });
            var crop = (Mat)imageAndSize.GetType().GetProperty("Image").GetValue(imageAndSize);
            var pixelSize = (double)imageAndSize.GetType().GetProperty("PixelSizeMicrons").GetValue(imageAndSize);

            // Contour 21 x 10 pixels at (20, 20), with a margin of at least 10 pixels.
            Assert.Equal(new Size(31, 20), crop.Size());
            // 400 µm over 200 pixels is 2 µm per pixel.
            Assert.Equal(2, pixelSize, 1);
            // Row 10, column 15 of the crop lies inside the rectangle that CreateImageWithBlobs
            // fills with 230.
            Assert.Equal(new Vec3b(230, 230, 230), crop.At<Vec3b>(10, 15));
        }
    }
}
