/*
 * Checks that data written through H5NORVOLORFile can be read back, and how it handles an older
 * file layout. The first test writes root datasets, an EDS header, spectrum and map, an electron
 * image and a layered image. It then disposes the writer, reopens the file read-only and compares
 * each value. The second test builds a version-1 layout directly with HDF5File and opens it under
 * a decimal-comma culture, first read-only and then read-write. It then reads the group under its
 * new name to see where the value ended up.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using NORVOLOR.Interop.HDF.H5NORVOLOR;
using NORVOLOR.Interop.HDF.HDF5;
using Xunit;

namespace NORVOLOR.Interop.HDF.Tests
{
    public class H5NORVOLORFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own GUID-named file, and
        /// Dispose removes it even when an assertion fails.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".h5oina");

        public void Dispose() => File.Delete(file);

        [Fact]
        public void WrittenAcquisitionIsReadBack()
        {
            // Six rows match the 3 by 2 cells in the layered header; a single nonzero byte at the
            // last row and column shows whether the layout survives the round trip.
            var rgb = new byte[6, 3];
            rgb[5, 2] = 200;
            // The writer must be disposed before the read-only open below, so everything written
            // is in the file when it is reopened.
            using (var created = new H5NORVOLORFile(file, FileOperationType.CreateNew))
            {
                created.WriteRootLevelDatasets("maker", "7.1");
                // The six spectrum values again match XCells times YCells, 3 times 2.
                created.WriteEdsHeaderAndData(new EdsHeader(3, 2, 0.5f, 0.25f, "project", 10f, -100f) { NumberChannels = 2048 },
                    new[] { 1f, 1, 1, 1, 1, 1 }, null, null, null, null);
                created.WriteEdsMap(EdsDataType.PeakArea, new[] { new EdsMapElement("Fe", new[] { 1f, 2, 3, 4, 5, 6 }, 26, "K", 0f, 6f) }, null);
                created.WriteElectronImageHeader(new ElectronImageHeader(3, 2, 0.5f, 0.25f, "project", 4, 1e-6f));
                created.WriteElectronImages(ElectronImageType.BSE, new[] { new ElectronImage("BSE", new ushort[] { 9, 8, 7, 6, 5, 4 }) });
                created.WriteLayeredImage("Layered 1", new LayeredImageHeader(3, 2, 0.5f, 0.25f, "project"),
                    new LayeredImageData(rgb, new ReadOnlyCollection<string>(new[] { "Fe" }), new ReadOnlyCollection<float>(new[] { 0.5f })));
            }

            // Only one acquisition was written, and it is listed under index 1.
            using (var read = new H5NORVOLORFile(file, FileOperationType.ReadOnly))
            {
                Assert.Equal(new[] { 1 }, read.AcquisitionIndices);
                read.ReadRootLevelDatasets(out var manufacturer, out var version);
                Assert.Equal(("maker", "7.1"), (manufacturer, version));

                Assert.True(read.IsEdsGroupPresent());
                var eds = read.ReadEdsHeader(null);
                Assert.Equal((3, 2, 0.5f, "project", 10f, (int?)2048), (eds.XCells, eds.YCells, eds.XStep, eds.ProjectLabel, eds.ChannelWidth, eds.NumberChannels));
                // The 6 passed here is the cell count, 3 times 2, that each map's data is read
                // with.
                var map = read.ReadEdsMap(EdsDataType.PeakArea, 6, null).Single();
                Assert.Equal(("Fe", 26, "K", 6f), (map.Name, map.AtomicNumber, map.XrayLine, map.UpperValue));
                Assert.Equal(new[] { 1f, 2, 3, 4, 5, 6 }, map.Data);
                // A map type that was never written reads back as null, not as an empty sequence.
                Assert.Null(read.ReadEdsMap(EdsDataType.Composition, 6, null));

                Assert.Equal(4, read.ReadElectronImageHeader().NumberFramesAveraged);
                var image = read.ReadElectronImages(ElectronImageType.BSE, 6).Single();
                Assert.Equal(new ushort[] { 9, 8, 7, 6, 5, 4 }, image.Data);

                Assert.Equal(new[] { "Layered 1" }, read.GetLayeredImagesNames());
                read.ReadLayeredImage("Layered 1", out var layeredHeader, out var layeredData);
                Assert.Equal(3, layeredHeader.XCells);
                Assert.Equal(rgb, layeredData.GetRGBData());
                Assert.Equal(new[] { "Fe" }, layeredData.LayerNames);
                Assert.Equal(new[] { 0.5f }, layeredData.LayerWeights);
            }
        }

        [Fact]
        public void Version1FileUnderDecimalCommaCultureFindsDataProcessingGroup()
        {
            // This builds the version-1 layout by hand: format version "1.0" and the dataset under
            // /1/AZtecICE.
            var old = new HDF5File(file);
            old.AddDataset("/Index", new[] { 1 });
            old.AddDataset("/Format Version", new[] { "1.0" });
            old.AddGroup("/1").AddGroup("/AZtecICE").AddDataset("/Value", new[] { 7 });
            old.CreateAll();

            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so the test shows the "1.0" version is
            // still recognised when the thread culture would read numbers differently.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var read = new H5NORVOLORFile(file, FileOperationType.ReadOnly))
                    Assert.True(read.IsDataProcessingGroupPresent());
                // The read-write open is disposed at once; the read below checks that the old
                // group's value is now found under /1/Data Processing.
                using (new H5NORVOLORFile(file, FileOperationType.ReadAndWrite)) { }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // ReadAll fills the supplied array in place, so this one-element array is the output
            // buffer.
            var value = new int[1];
            var renamed = new HDF5File(file);
            renamed.AddGroup("/1").AddGroup("/Data Processing").AddDataset("/Value", value);
            renamed.ReadAll();
            Assert.Equal(new[] { 7 }, value);
        }
    }
}
