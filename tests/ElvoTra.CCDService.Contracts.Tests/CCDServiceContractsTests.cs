/*
 * Tests the CCD service contracts. One test turns a spectral frame into bytes and back; one checks
 * that the region descriptor refuses regions whose end lies before their start; one parses
 * semicolon-separated read-out and binning mode tables that are written to the folder of a made-up
 * vendor.
 */
using System;
using System.IO;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.CCDService.Contracts;
using ElvoTra.CCDService.Contracts.Configuration;
using Xunit;

public class CCDServiceContractsTests
{
    [Fact]
    public void SpectralCCDData_RoundTripsAFrameThroughItsBytes()
    {
        var descriptor = new SpectralDataElementDescriptor(new CCDRegionDefinition(0, 100, 100, 0, 8, 2), typeof(ushort));
        // The number of points is the descriptor's DataPointsX times DataPointsY; the UTC
        // timestamp lets the round trip check that the kind is kept.
        var frame = new SpectralCCDData<ushort>(42, 3, new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), descriptor.DataPointsX * descriptor.DataPointsY);
        // 65535 is the largest ushort, so the round trip would show it if the top value were cut
        // off or read as signed.
        frame.SpectralDataPoints = new ushort[] { 1, 2, 65535, 400 };

        var back = SpectralCCDData<ushort>.FromBytes(frame.GetByteArray(), descriptor);

        Assert.Equal(42UL, back.DataNr);
        Assert.Equal(3, back.ChannelNr);
        Assert.Equal(frame.Timestamp, back.Timestamp);
        Assert.Equal(DateTimeKind.Utc, back.Timestamp.Kind);
        Assert.Equal(frame.SpectralDataPoints, back.SpectralDataPoints);
        // The element type must match the descriptor's ushort; reading the same bytes as a float
        // frame throws.
        Assert.Throws<Exception>(() => SpectralCCDData<float>.FromBytes(frame.GetByteArray(), descriptor));
    }

    [Fact]
    public void SpectralDataElementDescriptor_RefusesARegionWhoseEndLiesBeforeItsStart()
    {
        // The two cases reverse the first pair of region values and then the second pair, so each
        // axis is checked on its own.
        Assert.Throws<ArgumentException>(() => new SpectralDataElementDescriptor(new CCDRegionDefinition(100, 0, 1, 0, 8, 2), typeof(ushort)));
        Assert.Throws<ArgumentException>(() => new SpectralDataElementDescriptor(new CCDRegionDefinition(0, 100, 100, 8, 0, 1), typeof(ushort)));
    }

    [Fact]
    public void CameraTableParser_ReadsReadOutAndBinningModeTablesOfAVendor()
    {
        var readOutFile = ElvoTraDirectories.Instance.Service.Spectroscopy.GetReadOutModesFileByVendor("TestVendor");
        var binningFile = ElvoTraDirectories.Instance.Service.Spectroscopy.GetBinningModesFileByVendor("TestVendor");
        // The directory is created from the path with backslashes turned into the platform
        // separator, so the files can be written on other systems too.
        Directory.CreateDirectory(Path.GetDirectoryName(readOutFile.Replace('\\', Path.DirectorySeparatorChar)));
        // A row lists every task it serves, separated by spaces, and Default names the task it is
        // the default for; the first row leaves Gain empty, and the type-6 row belongs to another
        // camera type.
        File.WriteAllText(readOutFile, "Type;Tasks;Name;Default;ReadMode;Gain\n5;SingleSpectrum ContinuousSpectrum;Fast;SingleSpectrum;2;\n6;Image;Slow;Image;1;High\n");
        File.WriteAllText(binningFile, "Type;Tasks;Name;Default;Binning\n5;Image;Full;Image;1\n");

        var readOut = CameraTableParser.LoadReadOutModes(5, "TestVendor");
        var binning = CameraTableParser.LoadBinningModes(5, "TestVendor");

        // The type-5 row serves two tasks and becomes one entry for each; the type-6 row is left
        // out, so there are 2 entries.
        Assert.Equal(2, readOut.Entries.Count);
        var single = readOut.GetEntriesByTask(CCDTask.SingleSpectrum).Single();
        Assert.True(single.IsDefault);
        Assert.False(readOut.GetEntriesByTask(CCDTask.ContinuousSpectrum).Single().IsDefault);
        // The empty Gain column does not appear, so only "ReadMode = 2" remains.
        Assert.Equal("ReadMode = 2", single.ModeAndValuesAsString);
        Assert.Equal("Binning = 1", binning.GetEntriesByTask(CCDTask.Image).Single().ModeAndValuesAsString);
        // The table has no rows for type 7, so the camera type is unknown.
        Assert.Throws<UnknownElvoTraCCDTypeNumberException>(() => CameraTableParser.LoadBinningModes(7, "TestVendor"));
        var e = Assert.Throws<TableParseException>(() => CameraTableParser.CreateCCDModeEntryProvider(5, "Type;Tasks;Name;Default;Binning\n5;Image;Full;Image;1\nX;Image;Full;Image;1\n"));
        Assert.StartsWith("Error in line 2", e.Message);
    }
}
