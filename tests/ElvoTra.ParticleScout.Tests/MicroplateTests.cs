using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Microplate;
using OpenCvSharp;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    public class MicroplateTests
    {
        [Fact]
        public void WellsOfAPlateStandAroundTheTopLeftPosition()
        {
            // A 96-well plate, 9 mm between centers, wells of 6.5 mm, A1 at the given stage position.
            var parameters = new MicroplateParams(new Plate(12, 8), new RealPositionXY(5000, 3000), 9000, 6500);

            var wells = MicroplateHelper.CreateWells(parameters);
            var particles = wells.Select(x => MicroplateHelper.CreateParticle(x, parameters.DimMu)).ToList();
            using var image = MicroplateHelper.CreateImage(parameters);

            Assert.Equal(96, particles.Count);
            Assert.Equal("A1", particles[0].Name);
            var h12 = particles.Single(x => x.Name == "H12");
            // Rows go down the plate, to smaller stage Y.
            Assert.Equal(new RealPositionMicrons(5000 + 11 * 9000, 3000 - 7 * 9000, 0), h12.VisualCenterPoint);
            Assert.Equal(6500.0 * 6500, h12.Properties.GetPropertyOrNull(DefinedPropertyDescriptions.Area).Value);
            Assert.Equal(new RealPositionMicrons(5000 + 11 * 9000 - 3250, 3000 - 7 * 9000 + 3250, 0), h12.BoundingBox.LeftTop);

            // The image covers the plate: A1's center maps to the middle of the first well square.
            Assert.Equal(12 * 9000, image.ImageCoordinates.WidthInMicrons);
            var a1 = image.GetTransformation().ToPixel(particles[0].VisualCenterPoint);
            Assert.Equal(new Vec3b(160, 160, 160), image.RgbMat.At<Vec3b>((int)a1.Y, (int)a1.X));
            Assert.Equal(new Vec3b(255, 255, 255), image.RgbMat.At<Vec3b>(0, 0));
        }
    }
}
