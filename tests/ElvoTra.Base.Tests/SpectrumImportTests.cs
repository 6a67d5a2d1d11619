/*
 * Imports small spectra written to temporary files in each supported text format and in SPC, then
 * checks captions, metadata and X axes, which every importer returns in nanometres. The expected X
 * values are 100 to 400 rel. 1/cm converted at 532 nm excitation. Import unit and excitation come
 * from the shared SpectrumImportOptionsConfig singleton, so each test sets them first. Captions
 * are built from the file name, which is why each file gets its own random folder instead of a
 * random name.
 */
using System.IO;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.SpectrumImporter;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class SpectrumImportTests
    {
        private static readonly double[] wavenumbers = { 100, 200, 300, 400 };
        private static readonly double[] nanometers = wavenumbers.Select(x => WavenumberConverter.WavenumberToNanometer(x, 532)).ToArray();

        private static string writeFile(string aName, params string[] aLines)
        {
            var directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, aName);
            File.WriteAllLines(path, aLines);
            return path;
        }

        [Fact]
        public void TextFormatsImportWithXInNanometers()
        {
            SpectrumImportOptionsConfig.Instance.ExcitationWavelength = 532;
            SpectrumImportOptionsConfig.Instance.Unit = SpectrumImportUnit.Wavenumbers;

            // The first column is X and the others are Y; tab, semicolon and comma separators are
            // mixed, and the empty line is skipped.
            var columns = ColumnsASCIIImporter.Import(writeFile("cols.txt", "100\t1\t5", "200\t2\t6", "", "300;3;7", "400,4,8"));
            // Each Y column is captioned with the file name and a 1-based index.
            Assert.Equal(new[] { "cols 1", "cols 2" }, columns.Select(x => x.Caption));
            Assert.Equal(nanometers, columns[0].XDataNanometer);
            Assert.Equal(new float[] { 5, 6, 7, 8 }, columns[1].YData);
            Assert.Equal(532, columns[1].ExcitationWavelength);

            // The first row, which starts with an empty cell, holds X; each further row starts
            // with its caption.
            var rows = RowsASCIIImporter.Import(writeFile("rows.txt", "\t100\t200\t300\t400", "first\t1\t2\t3\t4", "second\t5\t6\t7\t8"));
            Assert.Equal(new[] { "first", "second" }, rows.Select(x => x.Caption));
            Assert.Equal(nanometers, rows[1].XDataNanometer);

            SpectrumImportOptionsConfig.Instance.Unit = SpectrumImportUnit.Nanometer;
            // With no caption column, the only spectrum takes the file name, and X is read as
            // nanometres, as set above.
            var rowsNm = RowsASCIIImporter.Import(writeFile("nm.txt", "540 541 542 543".Replace(' ', '\t'), "1\t2\t3\t4"));
            Assert.Equal(new[] { 540.0, 541, 542, 543 }, rowsNm[0].XDataNanometer);
            Assert.Equal("nm", rowsNm[0].Caption);

            // Two blocks: the first is in 1/cm with YFACTOR 2, so Y 1..4 becomes 2..8; the second
            // is in nanometres, where X follows from FIRSTX, LASTX and NPOINTS, 540 to 543 in
            // steps of 1.
            var jcamp = JCAMPImporter.Import(writeFile("a.jdx", "##TITLE=Quartz", "##XUNITS=1/CM", "##XFACTOR=1", "##YFACTOR=2",
                "##FIRSTX=100", "##LASTX=400", "##FIRSTY=1", "##NPOINTS=4", "##XYDATA=(X++(Y..Y))", "100 1 2 3 4", "##END=",
                "##TITLE=Second", "##XUNITS=NANOMETERS", "##XFACTOR=1", "##YFACTOR=1", "##FIRSTX=540", "##LASTX=543", "##FIRSTY=1",
                "##NPOINTS=4", "##XYDATA=(X++(Y..Y))", "540 1 2", "542 3 4", "##END="));
            Assert.Equal(new[] { "Quartz", "Second" }, jcamp.Select(x => x.Caption));
            Assert.Equal(nanometers, jcamp[0].XDataNanometer);
            Assert.Equal(new float[] { 2, 4, 6, 8 }, jcamp[0].YData);
            Assert.Equal(new[] { 540.0, 541, 542, 543 }, jcamp[1].XDataNanometer);

            var rruff = RRUFFImporter.Import(writeFile("quartz__R040031__Raman__785_nm.txt", "##NAMES=Quartz", "##RRUFFID=R040031",
                "##LOCALITY NAME=Brazil", "100, 1", "200, 2", "300, 3", "400, 4", "##END=", "500, 5"));
            Assert.Equal("Quartz", rruff.Caption);
            Assert.Equal(785, rruff.ExcitationWavelength);
            Assert.Equal(wavenumbers.Select(x => WavenumberConverter.WavenumberToNanometer(x, 785)), rruff.XDataNanometer);
            // Metadata keys keep the header names, with LOCALITY NAME turned into Locality_Name.
            Assert.Equal("Brazil", rruff.MetaData["Locality_Name"]);
            Assert.Equal("R040031", rruff.MetaData["RRUFFID"]);

            // Bracketed sections: the header gives the size and the 1/cm X unit, a typed line such
            // as int Accumulations gives a typed value, and the data pairs follow.
            var ascii = ElvoTraASCIIImporter.Import(writeFile("t.txt", "[ELVOTRA_TRUEMATCH_ASCII_HEADER]", "[SpectrumHeader]", "Title = Sample",
                "ExcitationWavelength = 532", "SpectrumSize = 4", "XDataKind = 1/cm", "[SampleMetaData]", "int Accumulations = 10",
                "[SpectrumData]", "100\t1", "200\t2", "300\t3", "400\t4"));
            Assert.Equal(nanometers, ascii.Single().XDataNanometer);
            // The value is the int 10 taken from the typed line, not the text.
            Assert.Equal(10, ascii.Single().MetaData["Accumulations"]);
        }

        [Fact]
        public void SPCExportImportsBack()
        {
            SpectrumImportOptionsConfig.Instance.ExcitationWavelength = 532;
            // An empty file named export.spc; the exporter overwrites it, and its name becomes the
            // caption.
            var path = writeFile("export.spc");
            var first = new ArbitrarySpacedRamanSpectrum("a", 532, nanometers, new float[] { 1, 2, 3, 4 });
            var second = new ArbitrarySpacedRamanSpectrum("b", 532, nanometers, new float[] { 5, 6, 7, 8 });

            SPCExporter.Export(path, SPCExporter.SpectralXUnit.Nanometer, first);
            var single = SPCImporter.Import(path).Single();
            Assert.Equal("export", single.Caption);
            Assert.Equal(first.YData, single.YData);
            // SPC stores X as float, so the expected values pass through float first.
            Assert.Equal(nanometers.Select(x => (double)(float)x), single.XDataNanometer);

            // Exported in relative 1/cm, the importer turns x back into nm.
            SPCExporter.Export(path, SPCExporter.SpectralXUnit.Rel1CM, first, second);
            var both = SPCImporter.Import(path);
            // Several spectra in one file are captioned with the file name and a 1-based index.
            Assert.Equal(new[] { "export 1", "export 2" }, both.Select(x => x.Caption));
            Assert.Equal(second.YData, both[1].YData);
            // The round trip through 1/cm loses precision, so X only has to match within 0.001 nm.
            Assert.All(both[1].XDataNanometer.Zip(nanometers, (x, y) => x - y), d => Assert.InRange(d, -1e-3, 1e-3));
        }

        [Fact]
        public void MalformedFilesGiveParseErrors()
        {
            // Nanometres are set so that X values are taken as given.
            SpectrumImportOptionsConfig.Instance.Unit = SpectrumImportUnit.Nanometer;
            // A row with two Y values among rows with one must be refused.
            Assert.Contains("same number of Y", Assert.Throws<ElvoTraParseException>(() =>
                ColumnsASCIIImporter.Import(writeFile("c.txt", "540\t1", "541\t2\t3", "542\t3", "543\t4"))).Message);
            // Six points are declared, but only four Y values follow.
            Assert.Contains("Expected # of Points", Assert.Throws<ElvoTraParseException>(() => JCAMPImporter.Import(writeFile("b.jdx",
                "##XUNITS=NANOMETERS", "##XFACTOR=1", "##YFACTOR=1", "##FIRSTX=540", "##LASTX=545", "##FIRSTY=1", "##NPOINTS=6",
                "##XYDATA=(X++(Y..Y))", "540 1 2 3 4", "##END="))).Message);
            // 600 characters of text are not an SPC header, so the version check fails.
            Assert.Contains("Wrong SPC File Version", Assert.Throws<ElvoTraParseException>(() =>
                SPCImporter.Import(writeFile("x.spc", new string('x', 600)))).Message);
        }
    }
}
