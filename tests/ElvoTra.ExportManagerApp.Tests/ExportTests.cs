/*
 * Builds a small WIP project in a temporary file in the constructor, loads it with
 * Main.LoadObjectVMs and drives the exporters on the loaded objects. The HDF5 tests export an
 * exchange file and read it back through h5oiwtFile, checking data and the converted space
 * transformations. The other tests check which selections the graph exporters accept, the CZI
 * image transformation, and the private CZI export steps, called by reflection. Every test reloads
 * the project, so the index casts rely on the object order set by the constructor: Topo, Video,
 * Image A, Image B, Spectrum A, Spectrum B, Line. Dispose removes both temporary files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.Persistence.WipFileReader;
using ElvoTra.Base.Persistence.WipFileWriter;
using ElvoTra.HDF5ImportExport;
using ElvoTra.ImportExportExchange;
using Xunit;

namespace ElvoTra.ExportManagerApp.Tests
{
    /// <summary>
    /// A WIP project with a topography, a video image, two component images and their spectra,
    /// loaded the way the Export Manager starts.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName already creates an empty file at this path, and the writer in the
        /// constructor fills it.
        /// </summary>
        private readonly string wip = Path.GetTempFileName();
        /// <summary>
        /// Only a path; the file appears once a test exports to it. Dispose deletes it either way,
        /// and File.Delete does not throw for a missing file.
        /// </summary>
        private readonly string h5 = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".h5oiwt");
        /// <summary>
        /// Static, so the id written into the metadata can be compared after export in every test.
        /// </summary>
        private static readonly Guid session = Guid.NewGuid();

        public ExportTests()
        {
            // Three marker positions and the session id, turned into the metadata string the space
            // transformation carries; the HDF5 and CZI tests read the third marker and the session
            // back.
            var portableCS = PortableCSToStringConverter.ToMetaDataString(new PortableCSParameters(
                new RealPositionXYZ(1, 2, 3), new RealPositionXYZ(4, 5, 6), new RealPositionXYZ(7, 8, 9.5), session));
            var writer = new WipFileWriter(wip);
            // 2 µm per pixel, pixel (1, 1) at world (100, 200, 0), the image turned by 90°.
            var viewPort = new ElvoTraViewPort3D(new Scale3D(2, 2, 1), RotationAngles.FromDegrees(0, 0, 90), new PixelPositionXYZ(1, 1, 0), new RealPositionXYZ(100, 200, 0));
            // Every object below uses this one space transformation, so topography, bitmap and
            // component images all map through the same viewport.
            int spaceId = writer.AddSpaceTransformation("Space", viewPort, null, new MetaDataBase[] { new MetaDataPortableCS(portableCS) });
            writer.AddImage(new ElvoTraImageObject("Topo", new float[] { 1, 2, 3, 4, 5, 6 }, 3, 2, spaceId, writer.AddZInterpretation("Height", "µm")));
            writer.AddBitmap(new ElvoTraBitmapObject("Video", new[] { 0x030201, 0x060504, 0x090807, 0x0C0B0A }, 2, 2, spaceId));
            // A single interpretation id shared by both component images.
            int auId = writer.AddZInterpretation("Weight", "a.u.");
            writer.AddImage(new ElvoTraImageObject("Image A", new float[] { 0, 1, 0, 1, 0, 1 }, 3, 2, spaceId, auId));
            writer.AddImage(new ElvoTraImageObject("Image B", new float[] { 1, 0, 1, 0, 1, 0 }, 3, 2, spaceId, auId));
            // The graph test treats this as 500 + 0.5 × bin nm over four bins, so bin 3 lies at
            // 501.5 nm.
            int xTransId = writer.AddSpectralTransformation("Spectral", new[] { 500.0, 0.5 }, 4);
            // 532 nm excitation, which the component analysis must report and the Raman-shift axis
            // starts from.
            int xIntId = writer.AddSpectralInterpretation("Raman", 532);
            int ctsId = writer.AddZInterpretation("Counts", "CCD cts");
            // 1 × 1 × 4 is one spectrum of four values.
            writer.AddGraph(new ElvoTraGraphObject("Spectrum A", new float[] { 1, 2, 3, 4 }, 1, 1, 4, spaceId, xTransId, xIntId, ctsId));
            writer.AddGraph(new ElvoTraGraphObject("Spectrum B", new float[] { 5, 6, 7, 8 }, 1, 1, 4, spaceId, xTransId, xIntId, ctsId));
            // 2 × 1 × 4 holds two spectra in one object, which loads as a graph series rather than
            // a single graph.
            writer.AddGraph(new ElvoTraGraphObject("Line", new float[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 2, 1, 4, spaceId, xTransId, xIntId, ctsId));
            writer.CloseProject();
        }

        public void Dispose()
        {
            File.Delete(wip);
            File.Delete(h5);
        }

        [Fact]
        public void StartLoadsTheProjectsObjectsIntoTheList()
        {
            // The test expects file order kept and kinds told apart: the image with the height
            // interpretation loads as TopoImage, the other images as Image, and the 2 × 1 × 4
            // graph as GraphSeries.
            var objects = Main.LoadObjectVMs(wip);

            Assert.Equal(new[] { "Topo", "Video", "Image A", "Image B", "Spectrum A", "Spectrum B", "Line" }, objects.Select(x => x.Object.Caption));
            Assert.Equal("TopoImage Bitmap Image Image Graph Graph GraphSeries", string.Join(" ", objects.Select(x => x.Kind)));
        }

        [Fact]
        public void HDF5ExportReadsBackWithTheSameDataAndTransformations()
        {
            var objects = Main.LoadObjectVMs(wip).Select(x => x.Object).ToArray();
            var topo = (TDImage)objects[0];
            var video = (TDBitmap)objects[1];
            var graphs = objects.OfType<TDGraph>().ToArray();
            // The blank name of the second component is expected back as "Component 2", its
            // 1-based position.
            var components = new[]
            {
                new HDF5Exporter.HDF5Component("A", graphs[0], new[] { (TDImage)objects[2] }),
                new HDF5Exporter.HDF5Component(" ", graphs[1], new[] { (TDImage)objects[3] }),
            };

            // One bitmap, the topography and both components; no single spectra are passed, so the
            // file must contain none.
            HDF5Exporter.CreateComponentsAndBitmapHDF5File(new HDF5Exporter.HDF5Data(new[] { video }, topo, null, components), h5);

            using (var file = h5oiwtFile.OpenForRead(h5))
            {
                using (var topography = file.FindTopography())
                {
                    Assert.Equal(topo.GetDataOrLoad(), topography.ReadImageLines(0, 2));
                    var trans = topography.Topography.SpaceTransformation;
                    // Pixel (0, 0) lies one pixel step before (1, 1), each step turned by 90°.
                    Assert.Equal(new[] { 102.0, 198, 0 }, trans.FirstPixelPosition.Select(x => Math.Round(x, 9)));
                    // These are the viewport's pixel steps after the 90° turn: scale 2 along x
                    // becomes (0, 2, 0) and along y becomes (−2, 0, 0), which puts pixel (0, 0) at
                    // (100, 200, 0) − (0, 2, 0) − (−2, 0, 0) = (102, 198, 0). Rounding to nine
                    // places removes the floating error of the rotation.
                    Assert.Equal(new[] { 0.0, 2, 0 }, trans.FirstDirection.Select(x => Math.Round(x, 9)));
                    Assert.Equal(new[] { -2.0, 0, 0 }, trans.SecondDirection.Select(x => Math.Round(x, 9)));
                    // The marker and session written in the constructor must reach the
                    // topography's portable CS info.
                    Assert.Equal(new[] { 7.0, 8, 9.5 }, topography.Topography.PortableCSInfo.PositionMarker3);
                    Assert.Equal(session, topography.Topography.PortableCSInfo.SessionGUID);
                }
                using (var micrograph = file.FindMicrographList().GetMicrograph(0))
                {
                    Assert.Equal("Video", micrograph.Micrograph.ImageCaption);
                    Assert.Equal(video.GetRGBDataOrLoad(), micrograph.ReadRGBImageLines(0, 2));
                    // Compared with the converter's own output for the same object, not with fixed
                    // numbers.
                    assertSame(SpaceTransConverter.CreateHDF5SpaceTrans(video), micrograph.Micrograph.ImageTransformation);
                }
                using (var analysis = file.FindComponentAnalysis())
                {
                    // Index 1 is the second component, built from Spectrum B and Image B.
                    Assert.Equal(new[] { "A", "Component 2" }, analysis.ComponentAnalysis.Components.Select(x => x.Name));
                    Assert.Equal(new[] { 5f, 6, 7, 8 }, analysis.ReadComponentSpectrum(1));
                    Assert.Equal(((TDImage)objects[3]).GetDataOrLoad(), analysis.ReadComponentCubeLines(1, 0, 2, 0));
                    Assert.Equal(532, analysis.ComponentAnalysis.SpectraInfo.ExcitationWavelength);
                    assertSame(SpaceTransConverter.CreateHDF5SpaceTrans((TDImage)objects[2]), analysis.ComponentAnalysis.CubeTrans);
                }
                // No single spectra were exported, so the finder yields null.
                Assert.Null(file.FindSingleSpectra());
            }
        }

        [Fact]
        public void HDF5ExportTakesComponentSpectraWithoutSpectralInterpretation()
        {
            var objects = Main.LoadObjectVMs(wip).Select(x => x.Object).ToArray();
            var graphs = objects.OfType<TDGraph>().ToArray();
            // Working on a clone removes the spectral interpretation without touching the loaded
            // Spectrum A.
            var spectrumA = (TDGraph)graphs[0].Clone();
            spectrumA.SpectralXInt = null;
            var components = new[]
            {
                new HDF5Exporter.HDF5Component("A", spectrumA, new[] { (TDImage)objects[2] }),
                new HDF5Exporter.HDF5Component("B", graphs[1], new[] { (TDImage)objects[3] }),
            };

            // Only components are exported, with no bitmaps and no topography.
            HDF5Exporter.CreateComponentsAndBitmapHDF5File(new HDF5Exporter.HDF5Data(null, null, null, components), h5);

            using (var file = h5oiwtFile.OpenForRead(h5))
            using (var analysis = file.FindComponentAnalysis())
            {
                // The test expects no excitation wavelength once one component spectrum lacks the
                // interpretation, while both spectra are still written in order.
                Assert.Null(analysis.ComponentAnalysis.SpectraInfo.ExcitationWavelength);
                Assert.Equal(new[] { 1f, 2, 3, 4 }, analysis.ReadComponentSpectrum(0));
                Assert.Equal(new[] { 5f, 6, 7, 8 }, analysis.ReadComponentSpectrum(1));
            }
        }

        [Fact]
        public void GraphAndWaterfallExportsDecideOnTheSelection()
        {
            var o = Main.LoadObjectVMs(wip).Select(x => x.Object).ToArray();
            // Indices follow the constructor's write order.
            ObjectBase topo = o[0], video = o[1], spectrumA = o[4], spectrumB = o[5], line = o[6];

            // The plain graph export accepts one or more single spectra and nothing else: no
            // series, no other object kind, no empty selection.
            Assert.True(GraphExporter.CanExport(new[] { spectrumA }));
            Assert.True(GraphExporter.CanExport(new[] { spectrumA, spectrumB }));
            Assert.False(GraphExporter.CanExport(new[] { line }));
            Assert.False(GraphExporter.CanExport(new[] { spectrumA, topo }));
            Assert.False(GraphExporter.CanExport(new ObjectBase[0]));

            // The waterfall needs several spectra of one kind: two single graphs or one series,
            // but not a mix, not with a bitmap and not an empty selection.
            Assert.False(GraphExporterWaterfall.CanExport(new[] { spectrumA }));
            Assert.True(GraphExporterWaterfall.CanExport(new[] { spectrumA, spectrumB }));
            Assert.True(GraphExporterWaterfall.CanExport(new[] { line }));
            Assert.False(GraphExporterWaterfall.CanExport(new[] { line, spectrumA }));
            Assert.False(GraphExporterWaterfall.CanExport(new[] { spectrumA, spectrumB, video }));
            Assert.False(GraphExporterWaterfall.CanExport(new ObjectBase[0]));

            // The exported X axis: the polynomial's nm at each bin, as Raman shift from 532 nm.
            Assert.Equal(new[] { 1e7 / 532 - 1e7 / 500, 1e7 / 532 - 1e7 / 501.5 }, GraphExporter.GetXData1CM((TDGraph)spectrumA).Where((x, i) => i % 3 == 0));
        }

        [Fact]
        public void UserSettingsAreSavedOnCloseOnceAnExportHasReadThem()
        {
            // Changes the shared settings instance and saves it to the user settings file.
            UserSettingsConfig.Instance.ExportGraphOptions.ShowLegend = false;
            UserSettingsConfig.SaveInstance();

            var file = ElvoTraDirectories.Instance.ExportManagerUserSettingsFile;
            // Loading the file directly checks the saved value, not the one in memory.
            Assert.False(PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<UserSettingsConfig>(file).ExportGraphOptions.ShowLegend);
            // Removed so the saved value does not carry into later tests or runs.
            File.Delete(file);
        }

        [Fact]
        public void CZIExportTakesPixelSizeRotationAndCentreFromTheSpaceTransformation()
        {
            // The project holds exactly one bitmap, so Single succeeds.
            var video = Main.LoadObjectVMs(wip).Select(x => x.Object).OfType<TDBitmap>().Single();

            var trans = SpaceTransConverter.ToImageTrans(video.SpaceTrans, video.ImageSize);

            // The viewport scale of 2 in x and y becomes the pixel size.
            Assert.Equal(new PixelSizeMicrons(2, 2), trans.PixelSize);
            Assert.Equal(new[] { 0.0, 0, 90 }, new[] { trans.Rotation.AlphaDegrees, trans.Rotation.BetaDegrees, trans.Rotation.GammaDegrees }.Select(x => Math.Round(x, 4)));
            // The expected centre is what the viewport gives for pixel (1, 1, 0.5), half the 2 × 2
            // × 1 size: pixel (1, 1) is the anchor at (100, 200, 0), and z scales by 1.
            Assert.Equal(new[] { 100.0, 200, 0.5 }, trans.Center.ToArray().Select(x => Math.Round(x, 9)));
            // The session id arrives through the metadata on the space transformation.
            Assert.Equal(session, trans.PortableCSParams.SessionID);
        }

        [ElvoTra.Base.Tests.WpfFact]
        public void CZIExportWritesAFilePerBitmapThatLoadsBack()
        {
            var video = Main.LoadObjectVMs(wip).Select(x => x.Object).OfType<TDBitmap>().Single();
            // A fresh folder per run; it ends in a backslash, and the expected file name below is
            // built the same way.
            var folder = Path.GetTempPath() + Guid.NewGuid() + "\\";
            Directory.CreateDirectory(folder);
            try
            {
                // The steps of ZeissCZIExporter.ExportZeissCZI behind its folder dialog and progress window.
                var exporter = typeof(ZeissCZIExporter);
                // Invokes a private static method of the exporter by name, so renaming one of
                // these methods or changing its parameters breaks this test only at run time.
                Func<string, object[], object> call = (name, args) => exporter.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
                var withTrans = (Array)call("createWithTransformationsShowWarning", new object[] { new[] { video } });
                // The element type of the returned array is not visible here, so its ImageTrans
                // property is read by reflection as well.
                var imageTrans = (ImageTransAndPortableCS)withTrans.GetValue(0).GetType().GetProperty("ImageTrans").GetValue(withTrans.GetValue(0));
                // The name is the folder, the bitmap caption and the CZI suffix, as the assertion
                // below expects.
                var file = (string)call("createValidFileName", new object[] { folder, video.Caption, FileFilters.CZI_SuffixWithPointOnly });
                call("writeBitmapToCZI", new object[] { file, new[] { video }, imageTrans });

                Assert.Equal(folder + "Video.czi", file);
                var loaded = ZeissCZILoaderSaver.Load(file, false);
                Assert.Equal("Video", Assert.Single(loaded.Mats).Caption);
                // Centre and pixel size must survive writing and loading the file.
                Assert.Equal(imageTrans.Center, loaded.Trans.Center);
                Assert.Equal(new PixelSizeMicrons(2, 2), loaded.Trans.PixelSize);
            }
            finally
            {
                // Recursive delete in finally, so the folder goes even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Exact comparison of the three vectors, so both sides must come from the same conversion;
        /// any rounding difference fails.
        /// </summary>
        private static void assertSame(SpaceTransformation aExpected, SpaceTransformation aActual)
        {
            Assert.Equal(aExpected.FirstPixelPosition, aActual.FirstPixelPosition);
            Assert.Equal(aExpected.FirstDirection, aActual.FirstDirection);
            Assert.Equal(aExpected.SecondDirection, aActual.SecondDirection);
        }
    }
}
