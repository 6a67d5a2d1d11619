/*
 * Writes a small H5NORVOLOR file with an EDS composition map, a BSE electron image and a layered
 * RGB image, imports it into a new WIP project and checks the objects that come out. importInto
 * opens the writer, adds the Z interpretation passed to the importer, and closes the project even
 * when the import throws. The second test relies on that when it feeds in a file that is not HDF5.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ElvoTra.Base.Persistence.WipFileReader;
using ElvoTra.Base.Persistence.WipFileWriter;
using NORVOLOR.Interop.HDF.H5NORVOLOR;
using Xunit;

namespace ElvoTra.ImportH5NORVOLORApp.Tests
{
    public class ImporterTests : IDisposable
    {
        private readonly string h5 = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".h5oina");
        private readonly string wip = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wip");

        public void Dispose()
        {
            File.Delete(h5);
            File.Delete(wip);
        }

        private static void importInto(string aWip, string aH5)
        {
            var writer = new WipFileWriter(aWip);
            try
            {
                int zIntID = writer.AddZInterpretation("Arbitraty Units Interpretation", "a.u.");
                // The importer writes into the open project and uses this interpretation id.
                H5NORVOLORToWIPImporter.Import(writer, aH5, zIntID);
            }
            finally { writer.CloseProject(true); }
        }

        [Fact]
        public void MapsElectronAndLayeredImagesBecomeWipObjects()
        {
            using (var file = new H5NORVOLORFile(h5, FileOperationType.CreateNew))
            {
                file.WriteRootLevelDatasets("maker", "7.1");
                // A 3 × 2 map of one float per pixel.
                file.WriteEdsHeaderAndData(new EdsHeader(3, 2, 0.5f, 0.25f, "project", 10f, -100f) { NumberChannels = 2048 },
                    new[] { 1f, 1, 1, 1, 1, 1 }, null, null, null, null);
                // One element, "Fe", with six values from 0 to 6 and two colours.
                file.WriteEdsMap(EdsDataType.Composition, new[] { new EdsMapElement("Fe", new[] { 0f, 1, 2, 3, 4, 6 }, 26, 0f, 6f, new byte[] { 0, 0, 0 }, new byte[] { 240, 120, 60 }, 1f) }, null);
                file.WriteElectronImageHeader(new ElectronImageHeader(3, 2, 0.5f, 0.25f, "project", 4, 1e-6f));
                // Two values above 32767 check how the 16-bit pixels are read.
                file.WriteElectronImages(ElectronImageType.BSE, new[] { new ElectronImage("BSE", new ushort[] { 9, 8, 7, 6, 32768, 60000 }) });
                // 4 × 3 bytes: each row of the array is one pixel's RGB in a 2 × 2 image; only
                // pixel 1 is set.
                var rgb = new byte[4, 3];
                rgb[1, 0] = 0x11; rgb[1, 1] = 0x22; rgb[1, 2] = 0x33;
                file.WriteLayeredImage("Layered", new LayeredImageHeader(2, 2, 1f, 1f, "project"),
                    new LayeredImageData(rgb, new ReadOnlyCollection<string>(new[] { "Fe" }), new ReadOnlyCollection<float>(new[] { 1f })));
            }

            importInto(wip, h5);

            var objects = WipDataLoader.Load(wip).Select(x => x.ObjectBase).ToArray();
            // The map yields two objects with the same caption, an image of values and a coloured
            // bitmap, followed by the electron and the layered image.
            Assert.Equal(new[] { "EDS Composition Fe", "EDS Composition Fe", "BSE BSE", "Layered" }, objects.Select(x => x.Caption));
            var map = Assert.IsType<TDImageWithData>(objects[0]);
            Assert.Equal(new float[] { 0, 1, 2, 3, 4, 6 }, map.GetDataOrLoad());
            Assert.Equal(3, map.ImageSize.Width);
            var electron = Assert.IsType<TDImageWithData>(objects[2]);
            // 32768 and 60000 arrive as large positive floats, so the 16-bit values are read as
            // unsigned.
            Assert.Equal(new float[] { 9, 8, 7, 6, 32768, 60000 }, electron.GetDataOrLoad());
            var colours = Assert.IsType<TDBitmapWithData>(objects[1]).GetRGBDataOrLoad();
            // Bytes 15 to 17 are the last of six pixels, whose value 6 is the element's top, and
            // the test expects the second colour there.
            Assert.Equal(new byte[] { 240, 120, 60 }, colours.Skip(15).Take(3));
            var layered = Assert.IsType<TDBitmapWithData>(objects[3]);
            // Bytes 3 to 5 are pixel 1, the only row set above.
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33 }, layered.GetRGBDataOrLoad().Skip(3).Take(3));
        }

        [Fact]
        public void InputThatIsNoH5NORVOLORFileIsRefused()
        {
            File.WriteAllText(h5, "not HDF5");
            // The exception from the import reaches the caller through importInto's finally.
            Assert.Throws<H5NORVOLORException>(() => importInto(wip, h5));
        }
    }
}
