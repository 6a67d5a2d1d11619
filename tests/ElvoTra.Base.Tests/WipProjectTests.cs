/*
 * writeProject builds a small WIP project in a temp file with WipFileWriter: an image, a bitmap
 * and a graph that share one space transformation, plus a spectral transformation, interpretations
 * and a text object, linked by the ids the Add calls return. The first test loads the project back
 * with WipDataLoader and checks the data, the links, the model-to-world mapping and delayed
 * loading from a stream, then reads the raw tags with TagFileReader. The second test damages a
 * copy of the bytes in four ways and checks the message of each TagFileReadException.
 */
using System;
using System.IO;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.WipFileReader;
using ElvoTra.Base.Persistence.WipFileWriter;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class WipProjectTests
    {
        private static string writeProject()
        {
            // GetTempFileName creates an empty file, and the writer then fills it.
            var path = Path.GetTempFileName();
            // The three markers and the GUID are packed into one string and attached both to the
            // space transformation and to the image; marker 3 (7, 8, 9.5) is checked after
            // loading.
            var portableCS = PortableCSToStringConverter.ToMetaDataString(new PortableCSParameters(
                new RealPositionXYZ(1, 2, 3), new RealPositionXYZ(4, 5, 6), new RealPositionXYZ(7, 8, 9.5), Guid.NewGuid()));
            var writer = new WipFileWriter(path);
            // Each Add call returns an id that later objects use to link to that entry.
            int zId = writer.AddZInterpretation("Height", "µm");
            // 2 µm per pixel, pixel (1, 1) lies at world (100, 200, 0), the image turned by 90°.
            var viewPort = new ElvoTraViewPort3D(new Scale3D(2, 2, 1), RotationAngles.FromDegrees(0, 0, 90), new PixelPositionXYZ(1, 1, 0), new RealPositionXYZ(100, 200, 0));
            int spaceId = writer.AddSpaceTransformation("Space", viewPort, null, new MetaDataBase[] { new MetaDataPortableCS(portableCS) });
            // A 3 by 2 image needs exactly six values; it links to the space transformation and to
            // the "Height" interpretation.
            writer.AddImage(new ElvoTraImageObject("Topo", new float[] { 1, 2, 3, 4, 5, 6 }, 3, 2, spaceId, zId),
                new MetaDataBase[] { new MetaDataImageDataCategory(ImageDataCategory.Overlay), new MetaDataPortableCS(portableCS) });
            // The packed pixels come back low byte first: 0x030201 gives bytes 1, 2, 3 and
            // 0x060504 gives 4, 5, 6.
            writer.AddBitmap(new ElvoTraBitmapObject("Video", new[] { 0x030201, 0x060504 }, 2, 1, spaceId));
            int xTransId = writer.AddSpectralTransformation("Spectral", new[] { 500.0, 0.5 }, 4);
            int xIntId = writer.AddSpectralInterpretation("Raman", 532);
            int cpsId = writer.AddZInterpretation("Counts", "CCD cts");
            // Eight values are 2 by 1 spatial points times 4 spectral points each; the graph links
            // to the space, spectral and counts entries.
            writer.AddGraph(new ElvoTraGraphObject("Spectra", new float[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 2, 1, 4, spaceId, xTransId, xIntId, cpsId));
            var text = new ElvoTraTextObject("Info");
            writer.AddText(text, "Notes");
            // The project must be closed before any reader opens the file.
            writer.CloseProject();
            return path;
        }

        [Fact]
        public void WrittenProjectLoadsBackWithLinksAndData()
        {
            var path = writeProject();

            var objects = WipDataLoader.Load(path).Select(x => x.ObjectBase).ToArray();

            // Transformations and interpretations are only link targets; the text is skipped.
            Assert.Equal(new[] { "Topo", "Video", "Spectra" }, objects.Select(x => x.Caption));
            var image = Assert.IsType<TDImageWithData>(objects[0]);
            Assert.Equal(new ImageSizePixel(3, 2), image.ImageSize);
            Assert.Equal(new float[] { 1, 2, 3, 4, 5, 6 }, image.GetDataOrLoad());
            Assert.True(image.IsTopography);
            // Marker 3 is read from the portable CS string of the space transformation that the
            // image links to.
            Assert.Equal(new RealPositionXYZ(7, 8, 9.5), PortableCSFromStringConverter.FromMetaDataString(image.SpaceTrans.PortableCSString).Marker3);

            var trans = image.SpaceTrans;
            // Rebuilds the viewport from the matrices and origins stored in the file, so the
            // mapping below checks what was saved, not the writer's object.
            var viewPort = new ElvoTraViewPort3D(new ElvoTraMatrix3D(trans.ScaleMatrix), new ElvoTraMatrix3D(trans.RotationMatrix),
                new ElvoTraVector3D(trans.ModelOrigin), new ElvoTraVector3D(trans.WorldOrigin));
            // Model (3, 0, 0) minus the model origin (1, 1, 0) is (2, -1, 0); scaled by 2 it is
            // (4, -2, 0); turned 90° it is (2, 4, 0); plus the world origin (100, 200, 0) it is
            // (102, 204, 0). Rounding to 9 digits removes floating-point noise from the rotation.
            var world = viewPort.ModelToWorld(3, 0, 0);
            Assert.Equal(new[] { 102.0, 204.0, 0.0 }, world.ToArray().Select(x => Math.Round(x, 9)));
            // The inverse mapping must lead back to the model point that was put in.
            Assert.Equal(new[] { 3.0, 0.0, 0.0 }, viewPort.WorldToModel(world).ToArray().Select(x => Math.Round(x, 9)));

            var bitmap = Assert.IsType<TDBitmapWithData>(objects[1]);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, bitmap.GetRGBDataOrLoad());
            // Only the types are compared: the bitmap, like the image, gets a space transformation
            // of the same class.
            Assert.Same(trans.GetType(), bitmap.SpaceTrans.GetType());

            var graph = Assert.IsType<TDGraphWithData>(objects[2]);
            Assert.Equal(4, graph.SizeGraph);
            Assert.Equal(new float[] { 1, 2, 3, 4, 5, 6, 7, 8 }, graph.GetDataOrLoad());
            Assert.Equal(new[] { 500.0, 0.5 }, graph.SpectralXTrans.Polynom);
            Assert.Equal(4.0, graph.SpectralXTrans.PolynomStopBin);
            Assert.Equal(532.0, graph.SpectralXInt.ExcitationWavelength);
            Assert.Equal("CCD cts", graph.ZInterpretation.UnitName);

            // Delayed loading reads the pixels from the caller's open stream.
            using (var stream = File.OpenRead(path))
            {
                // The second argument asks for delayed loading: the objects come back as the
                // WithoutData types, and their data is read from the stream when requested, so the
                // GetDataOrLoad calls stay inside the using block.
                var delayed = WipDataLoader.Load(stream, true).Select(x => x.ObjectBase).ToArray();
                Assert.Equal(image.GetDataOrLoad(), ((TDImageWithoutData)delayed[0]).GetDataOrLoad());
                Assert.Equal(bitmap.GetRGBDataOrLoad(), ((TDBitmapWithoutData)delayed[1]).GetRGBDataOrLoad());
            }

            using (var reader = new TagFileReader(path))
            {
                // The file starts with this 8-character identification, which the refusal test
                // below overwrites.
                Assert.Equal("WIT_PR06", reader.Identification);
                Assert.Equal("TDText", reader.RootTag["Data"].ReadString("DataClassName 8"));
                // The TDText entry the loader skipped is still in the file, and nine is the number
                // of Add calls in writeProject.
                Assert.Equal(9, reader.RootTag["Data"].ReadValue<int>("NumberOfData"));
            }
            File.Delete(path);
        }

        [Fact]
        public void TruncatedOrForeignFilesAreRefused()
        {
            var path = writeProject();
            // The bytes are kept and the file removed; each damaged variant is written to its own
            // new temp file.
            var bytes = File.ReadAllBytes(path);
            File.Delete(path);
            // A new file for each case: a reader that fails while opening keeps its file open.
            Func<byte[], string> refusal = content =>
            {
                var file = Path.GetTempFileName();
                File.WriteAllBytes(file, content);
                return Assert.Throws<TagFileReadException>(() => WipDataLoader.Load(file)).Message;
            };

            // Cutting the file in half leaves ranges that point past its end.
            Assert.Contains("Invalid data range", refusal(bytes.Take(bytes.Length / 2).ToArray()));
            // The first 8 bytes hold the identification, so replacing them with another
            // 8-character identification keeps every later offset unchanged; "WIT_PRCT" is refused
            // as too old.
            Assert.Contains("too old", refusal(System.Text.Encoding.ASCII.GetBytes("WIT_PRCT").Concat(bytes.Skip(8)).ToArray()));
            // An identification of the right length but unknown is refused as wrong rather than as
            // old.
            Assert.Contains("Wrong Identification", refusal(System.Text.Encoding.ASCII.GetBytes("FOREIGN!").Concat(bytes.Skip(8)).ToArray()));
            // A short line of text that is no tag file fails while the stream is being read.
            Assert.Contains("ReadStream error", refusal(System.Text.Encoding.ASCII.GetBytes("no project file at all")));
        }
    }
}
