/*
 * Runs particle finding end to end on drawn images. A threshold turns an RgbImage into an
 * ImageMask, ParticlePropertiesCalculator finds one set of pixel properties per blob, and
 * ParticleToReal converts them to microns with the image's transformation. A second test shows
 * WatershedIntegrator splitting two touching blobs that a plain threshold merges.
 * CreateImageWithBlobs is also the shared image of the export, import and persistence tests.
 */
using System.Linq;
using System.Threading;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.FindParticles;
using ElvoTra.ParticleScout.FindParticles.Algorithm;
using ElvoTra.ParticleScout.FindParticles;
using ElvoTra.ParticleScout.FindParticles.CreateMask;
using OpenCvSharp;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    public class FindParticlesTests
    {
        internal static RgbImageWithCoordinates CreateImageWithBlobs()
        {
            // 200 x 100 pixels over 400 x 200 µm: 2 µm per pixel.
            var mat = new Mat(100, 200, MatType.CV_8UC3, Scalar.All(20));
            // The filled rectangle (thickness −1) covers pixels 20 to 40 across and 20 to 30 down,
            // and the disc at (120, 50) has radius 15. Both are drawn at 230 over a background of
            // 20.
            Cv2.Rectangle(mat, new Rect(20, 20, 21, 11), Scalar.All(230), -1);
            Cv2.Circle(mat, new Point(120, 50), 15, Scalar.All(230), -1);
            return new RgbImageWithCoordinates(mat, new ImageCoordinates(400, 200, new RealPositionMicrons(1000, 2000, 0), 0));
        }

        [Fact]
        public void ThresholdMaskContoursAndPropertiesGiveOneParticlePerBlobInMicrons()
        {
            using var image = CreateImageWithBlobs();
            using var mask = new ImageMask(new Size(200, 100));
            // The automatic threshold must fall between the background 20 and the blobs 230, and
            // the call fills mask.
            double threshold = ThresholdCalculator.CreateMaskWithAutoThreshold(new RgbImage(image.RgbMat), null, mask, true);
            Assert.InRange(threshold, 20, 230);

            // Two separate blobs give exactly two property sets.
            var properties = ParticlePropertiesCalculator.FindParticlesOnMask(mask, null, CancellationToken.None, true);
            Assert.Equal(2, properties.Count);

            var particles = properties.Select(x => ParticleToReal.ConvertParticlePropertiesToParticleReal(x, image.GetTransformation())).ToList();
            // The rectangle starts at 1040 µm and the disc near 1000 + 105 × 2 = 1210 µm, so 1100
            // tells them apart.
            var rectangle = particles.Single(x => x.BoundingBox.LeftTop.X < 1100);
            var circle = particles.Single(x => x.BoundingBox.LeftTop.X > 1100);

            // The rectangle's outline runs through the centres of its border pixels: 20 x 10 pixels.
            Assert.Equal(200 * 4, value(rectangle, DefinedPropertyDescriptions.Area), 0);
            Assert.Equal(40, value(rectangle, DefinedPropertyDescriptions.Length), 1);
            Assert.Equal(20, value(rectangle, DefinedPropertyDescriptions.Width), 1);
            Assert.Equal(20, value(rectangle, DefinedPropertyDescriptions.FeretMin), 1);
            Assert.Equal(1000 + 20 * 2, rectangle.BoundingBox.LeftTop.X, 1);

            // A diameter of about 30 pixels at 2 µm per pixel is near 60 µm.
            Assert.InRange(value(circle, DefinedPropertyDescriptions.FeretMax), 58, 61);
            // The outline of a disc of radius 15 pixels runs about half a pixel inside its rim.
            Assert.InRange(value(circle, DefinedPropertyDescriptions.Area), System.Math.PI * 28 * 28, System.Math.PI * 30 * 30);
        }

        [Fact]
        public void WatershedMaskSplitsTwoTouchingBlobsIntoTwoParticles()
        {
            // Two bright cones whose discs touch: one particle after the threshold, two after the
            // watershed.
            var mat = new Mat(40, 64, MatType.CV_8UC3, Scalar.All(0));
            for (int y = 0; y < mat.Rows; y++)
                for (int x = 0; x < mat.Cols; x++)
                {
                    // d is the distance to the nearer of the centres (20, 20) and (44, 20), which
                    // are 24 pixels apart.
                    double d = System.Math.Min(System.Math.Sqrt((x - 20) * (x - 20) + (y - 20) * (y - 20)), System.Math.Sqrt((x - 44) * (x - 44) + (y - 20) * (y - 20)));
                    // Inside radius 13 the brightness falls from 240 at a centre to 120 at the
                    // midpoint x = 32 (d = 12). The discs therefore overlap, and no pixel between
                    // them is dark.
                    if (d < 13)
                        mat.Set(y, x, new Vec3b((byte)(240 - 10 * d), (byte)(240 - 10 * d), (byte)(240 - 10 * d)));
                }
            using var image = new RgbImage(mat);
            // Every painted pixel is at least 240 − 10 × 13 = 110, above the threshold of 20, so
            // the mask holds one joined region.
            using var thresholdMask = ThresholdCalculator.CreateMask(image, null, 20, true);
            Assert.Single(ParticlePropertiesCalculator.FindParticlesOnMask(thresholdMask, null, CancellationToken.None, false));

            var watershed = new WatershedIntegrator(new WatershedSettingsConfiguration { LocalRegionFactor = 0.3 });
            // The watershed preview mask must separate the two brightness peaks into two regions.
            using var mask = watershed.CalculatePreviewMask(image, null, true, CancellationToken.None);
            Assert.Equal(2, ParticlePropertiesCalculator.FindParticlesOnMask(mask, null, CancellationToken.None, false).Count);
        }

        /// <summary>
        /// Reads a property's value, and the tests call it only with properties the particle has.
        /// </summary>
        private static double value(Particle particle, NameAndUnit property) => particle.Properties.GetPropertyOrNull(property).Value;
    }
}
