/*
 * Round-trips the shared sample project from ProjectPersistenceTests.CreateProject through a Zeiss
 * data exchange zip. ZeissDataExchangeExport writes the zip and ZeissDataExchangeImport reads it
 * back. The first particle must keep its name, area, contour, centre, material and spectrum, and
 * the second must stay without a spectrum. The image must keep its pixels and its top-left Y.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ZeissImportExport;
using OpenCvSharp;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    public class ExchangeFileTests
    {
        [Fact]
        public void ExportedExchangeZipImportsWithParticlesSpectraAndImage()
        {
            var project = ProjectPersistenceTests.CreateProject();
            // A GUID name keeps parallel runs apart, and the finally block deletes the zip even
            // when an assertion fails.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            try
            {
                ZeissDataExchangeExport.SaveToFile(file, new ZeissProject(project.ParticleList, new[] { project.ImageWithCoordinatesOrNull }.ToList()), null, CancellationToken.None);
                var imported = ZeissDataExchangeImport.Import(file, null, CancellationToken.None);

                Assert.Equal(new[] { "1", "2" }, imported.ParticleList.Select(x => x.Name));
                var particle = imported.ParticleList[0];
                Assert.Equal(42.5, particle.Properties.GetPropertyOrNull(DefinedPropertyDescriptions.Area).Value);
                Assert.Equal(project.ParticleList[0].Contour.ContourPoints, particle.Contour.ContourPoints);
                Assert.Equal(new RealPositionMicrons(2, 3, 0), particle.VisualCenterPoint);
                Assert.Equal("PE", particle.FirstSpectrumAndMaterial.Material.Name);
                Assert.Equal(new[] { 1f, 5f, 2f, 4f }, particle.FirstSpectrumAndMaterial.Spectrum.YData);
                Assert.False(imported.ParticleList[1].HasSpectrum);

                var image = imported.Images.Single();
                Assert.Equal(2000, image.ImageCoordinates.TopLeft.Y);
                // Cv2.Norm of two images is the L2 norm of their difference, so 0 means every
                // pixel came back unchanged.
                Assert.Equal(0, Cv2.Norm(project.ImageWithCoordinatesOrNull.RgbMat, image.RgbMat));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
