/*
 * Round-trips the HDF5 exchange format through h5oiwtFile. One writable file receives a component
 * analysis, a micrograph list, a topography and single spectra, and each is read back with its
 * values. Writers and readers are disposable and nested inside the file's using block. Two further
 * tests check that a plain HDF5 file without the exchange attributes is rejected, and that
 * ErrorDescriptionCollector reports the library's error stack while allowing only one collector at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvoTra.HDF5ImportExport;
using ElvoTra.ImportExportExchange;
using Xunit;

namespace ElvoTra.HDF5ImportExport.Tests
{
    public class ExchangeFileTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".h5oiwt");

        public void Dispose() => File.Delete(file);

        /// <summary>
        /// Image transformation for the given size, with the same fixed vector for every image.
        /// </summary>
        private static SpaceTransformation Image(int x, int y) => SpaceTransformation.ImageTransformation(new ImageSize(x, y), new[] { 1.0, 2.0, 3.0 });

        [Fact]
        public void WrittenElementsAreReadBack()
        {
            var spectrumTrans = new SpectrumTransformation(3, new[] { 500.0, 0.1 });
            // Two components on a 2 × 2 × 1 cube with unit steps along each axis, excitation 532
            // nm.
            var ca = new ComponentAnalysis(
                new[] { new Component("A", new ComponentSpectrum("cts"), new ComponentCube("a.u.")), new Component("B", new ComponentSpectrum("cts"), new ComponentCube("a.u.")) },
                SpaceTransformation.CubeTransformation(new CubeSize(2, 2, 1), new[] { 0.0, 0, 0 }, new[] { 1.0, 0, 0 }, new[] { 0, 1.0, 0 }, new[] { 0, 0, 1.0 }),
                new ComponentSpectraInfo(spectrumTrans, 532), null);
            // A single spectrum at one point with its own caption, unit and 785 nm excitation, all
            // checked after reading.
            var spectrum = new Spectrum(new[] { 7f, 8f, 9f }, SpaceTransformation.PointTransformation(new[] { 4.0, 5, 6 }), spectrumTrans, "point", "cts", 785);
            // 12 bytes: 2 × 2 pixels with three channels each.
            var rgb = Enumerable.Range(0, 2 * 2 * 3).Select(i => (byte)i).ToArray();

            using (var writable = h5oiwtFile.CreateWritable(file, "tests"))
            {
                using (var caWriter = writable.AddComponentAnalysis(ca))
                {
                    caWriter.WriteComponentSpectrum(1, new[] { 1f, 2f, 3f });
                    caWriter.WriteComponentCubeLines(1, 0, 2, 0, new[] { 4f, 5f, 6f, 7f });
                }
                using (var micrographs = writable.AddMicrographList())
                using (var micrograph = micrographs.AddMicrograph(new Micrograph(Image(2, 2), "video")))
                    micrograph.WriteRGBImageLines(0, 2, rgb);
                // 2 × 1: one line of two values.
                using (var topography = writable.AddTopography(new Topography(Image(2, 1), "height")))
                    topography.WriteImageLines(0, 1, new[] { 0.5f, 1.5f });
                using (var spectra = writable.AddSingleSpectra())
                    spectra.AddSpectra(new[] { spectrum });
            }

            using (var readable = h5oiwtFile.OpenForRead(file))
            {
                using (var caReader = readable.FindComponentAnalysis())
                {
                    Assert.Equal(new[] { "A", "B" }, caReader.ComponentAnalysis.Components.Select(c => c.Name));
                    Assert.Equal(532, caReader.ComponentAnalysis.SpectraInfo.ExcitationWavelength);
                    Assert.Equal(new[] { 1f, 2f, 3f }, caReader.ReadComponentSpectrum(1));
                    Assert.Equal(new[] { 6f, 7f }, caReader.ReadComponentCubeLines(1, 1, 1, 0));
                }
                var micrographList = readable.FindMicrographList();
                Assert.Equal(1, micrographList.NumberOfMicrographs);
                using (var micrograph = micrographList.GetMicrograph(0))
                {
                    Assert.Equal("video", micrograph.Micrograph.ImageCaption);
                    Assert.Equal(rgb, micrograph.ReadRGBImageLines(0, 2));
                }
                using (var topography = readable.FindTopography())
                {
                    Assert.Equal("height", topography.Topography.Caption);
                    Assert.Equal(new[] { 0.5f, 1.5f }, topography.ReadImageLines(0, 1));
                }
                var spectra = readable.FindSingleSpectra();
                Assert.Equal(1, spectra.NumberOfSpectra);
                var read = spectra.ReadSpectra(new[] { 0 }).Single();
                Assert.Equal(spectrum.SpectrumData, read.SpectrumData);
                Assert.Equal(("point", "cts", (double?)785), (read.Caption, read.Unit, read.ExcitationWavelength));
                Assert.Equal(new[] { 4.0, 5, 6 }, read.Location.FirstPixelPosition);
            }
        }

        [Fact]
        public void HDF5FileWithoutExchangeAttributesIsRejected()
        {
            // An empty HDF5 file made with the raw library; it has none of the exchange
            // attributes.
            HDF.PInvoke.H5F.close(HDF.PInvoke.H5F.create(file, HDF.PInvoke.H5F.ACC_TRUNC));

            var error = Assert.Throws<Exception>(() => h5oiwtFile.OpenForRead(file));
            Assert.Contains("Structure-Attribute must be ElvoTra Data Exchange", error.Message);
        }

        [Fact]
        public void ErrorCollectorCapturesTheLibrarysErrorStack()
        {
            File.WriteAllText(file, "not HDF5");
            var reported = new List<ErrorAtDepth>();

            // Registers a collector whose callback receives the library's errors until disposal.
            using (new ErrorDescriptionCollector(errors => reported.AddRange(errors)))
            {
                // A second collector cannot be created while the first is registered.
                Assert.Throws<Exception>(() => new ErrorDescriptionCollector());
                // Opening a file that is not HDF5 fails, and the library's errors reach the
                // callback.
                Assert.ThrowsAny<Exception>(() => h5oiwtFile.OpenForRead(file));
            }

            Assert.Contains(reported, e => e.Error.Contains("unable to open file"));
            // Succeeds only if disposing the first collector unregistered it.
            using (new ErrorDescriptionCollector()) { } // the first one was unregistered
        }
    }
}
