/*
 * Tests the CZI loader and saver. One named bitmap is saved with its transform (pixel size,
 * rotation, centre and marker positions), and loading must give back the same values, caption and
 * pixel bytes. Loading a file of another kind must raise IOException. Each test works on a
 * temporary file and deletes it in finally.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElvoTra.Base.ImageAlgorithm;
using ElvoTra.Base.Persistence.WipFileReader;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class CziTests
    {
        [WpfFact]
        public void SaveThenLoad_GivesBackStagePositionRotationPixelSizeAndMarkers()
        {
            // The image is 4 × 2 pixels at 3 bytes each (Bgr24), so the stride is 4 * 3 = 12. In
            // B,G,R order, byte 2 is the red byte of pixel (0,0).
            var pixels = new byte[4 * 2 * 3];
            pixels[2] = 255; // the first pixel is red
            var bitmap = BitmapSource.Create(4, 2, 96, 96, PixelFormats.Bgr24, null, pixels, 4 * 3);
            var markers = new PortableCSParameters(new RealPositionXYZ(1, 2, 3), new RealPositionXYZ(4, 5, 6), new RealPositionXYZ(7, 8, 9), Guid.NewGuid());
            var trans = new ImageTransAndPortableCS(new PixelSizeMicrons(0.5, 0.25), RotationAngles.FromDegrees(0, 0, 30), new RealPositionXYZ(100, -200, 7), markers);
            string file = Path.GetTempFileName();
            try
            {
                ZeissCZILoaderSaver.Save(new ZeissCZIBitmapSaveInfo(new[] { new BitmapAndName(bitmap, "Raman") }, trans, file));
                var loaded = ZeissCZILoaderSaver.Load(file, false);

                Assert.Equal(trans.Center, loaded.Trans.Center);
                Assert.Equal(trans.PixelSize, loaded.Trans.PixelSize);
                // Only the rotation about Z (gamma, 30 degrees) is checked, rounded to 9 decimal
                // places.
                Assert.Equal(30, loaded.Trans.Rotation.GammaDegrees, 9);
                Assert.Equal(markers, loaded.Trans.PortableCSParams);
                var mat = Assert.Single(loaded.Mats);
                Assert.Equal("Raman", mat.Caption);
                // Vec3b(0, 0, 255) is in B,G,R order, so the red first pixel must come back in the
                // same byte order.
                Assert.Equal(new OpenCvSharp.Vec3b(0, 0, 255), mat.Mat.At<OpenCvSharp.Vec3b>(0, 0));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [WpfFact]
        public void Load_OfAnotherFileType_IsAnIOException()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "no image");
            try
            {
                // ImageDocument.Open would read the first byte, 'n' (110), as the tag's length and
                // run past the end of this 8-byte file, which its EndOfStreamException branch
                // turns into ArgumentException. The test requires Load to report such a file as
                // IOException.
                Assert.Throws<IOException>(() => ZeissCZILoaderSaver.Load(file, false));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
