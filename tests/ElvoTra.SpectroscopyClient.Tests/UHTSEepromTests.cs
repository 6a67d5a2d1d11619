/*
 * Checks the UHTS setup tools. The grating list is parsed from a semicolon CSV, and
 * ValidateSpectrographSetupData accepts a two-grating setup but refuses bad ones with
 * SpectrographSetupDataValidationException. EEPROM contents are written to a stream and read back
 * through factory delegates: one writes into a MemoryStream, the other reads from a new
 * MemoryStream over its bytes.
 */
using System.IO;
using System.Linq;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectroscopyClient.UHTSEepromSetup;
using Xunit;

namespace ElvoTra.SpectroscopyClient.Tests
{
    public class UHTSEepromTests
    {
        [Fact]
        public void Grating_list_is_read_and_a_bad_setup_is_rejected()
        {
            // The header row comes first, and the blaze wavelength 450.5 is read as a float.
            var gratings = GratingListParser.ParseFromCSV("GratingTypeID;DisplayName;GroovesPerMM;BlazeWavelengthNM\nG600;600 g/mm;600;500\nG1800;1800 g/mm;1800;450.5\n").ToList();
            Assert.Equal(new[] { "G600", "G1800" }, gratings.Select(x => x.GratingID));
            Assert.Equal(450.5f, gratings[1].BlazeWavelengthNM);

            var info = new UHTSSetupInfo("UHTS 300", (int)UHTSHardwareIdForEEPROM.UHTS300S_VIS, 300, 25, 0, 500, new[] { "G600", "G1800" }, new[] { "G600" });
            // Builds a setup on a two-grating turret with serial number 7 unless another is given.
            UHTSSetupData Setup(SetupGrating[] aGratings, int aSerial = 7) => new UHTSSetupData(info, null, GratingTurretType.TwoGratingTurret, aGratings, aSerial);

            var validated = ValidateSpectrographSetupData.ValidateUHTSSetupData(Setup(new[] { gratings[0], gratings[1] }), false);
            Assert.Equal(2, validated.ValidatedGratings.Count);
            Assert.Equal(7, validated.ValidatedDefaults.SerialNumber);

            // These are refused in turn: an empty first slot, three gratings on a two-grating
            // turret, serial number 0, and a one-grating setup with the flag set to true.
            Assert.Throws<SpectrographSetupDataValidationException>(() => ValidateSpectrographSetupData.ValidateUHTSSetupData(Setup(new[] { null, gratings[1] }), false));
            Assert.Throws<SpectrographSetupDataValidationException>(() => ValidateSpectrographSetupData.ValidateUHTSSetupData(Setup(new[] { gratings[0], gratings[1], gratings[0] }), false));
            Assert.Throws<SpectrographSetupDataValidationException>(() => ValidateSpectrographSetupData.ValidateUHTSSetupData(Setup(new[] { gratings[0] }, 0), false));
            Assert.Throws<SpectrographSetupDataValidationException>(() => ValidateSpectrographSetupData.ValidateUHTSSetupData(Setup(new[] { gratings[0] }), true));
        }

        [Fact]
        public void EEPROM_contents_round_trip_through_their_stream_form()
        {
            var defaults = new UHTSDefaults(UHTSHardwareIdForEEPROM.UHTS600S_VIS, 4711, 600, 0.4f, 0.01f, 532, new HarmonicDriveEncoderInfo(32, 50));
            var disc = new HarmonicDriveEncoderDiscProperties(50000, 0.01, 400000, 0, uint.MaxValue, 1000);
            var grating = new UHTSGratingEEPROMData(1, true, 1800, 450, 0.02f, 0.5f, 0.001f, 0.2f, 0.003f, 601, 1.01f);
            var contents = new UHTSEEPROMContents(defaults, disc, new[] { grating });

            var stream = new MemoryStream();
            UHTSEEPROMContentsToStream.StoreEEPROMContentsToStream(contents, () => stream);
            // ToArray copies the written bytes, so reading starts at the beginning whatever
            // position the written stream is left at.
            var loaded = UHTSEEPROMContentsToStream.ReadEEPROMContentsFromStream(() => new MemoryStream(stream.ToArray()));

            Assert.True(loaded.IsValid);
            // Header, encoder and grating values must come back as written, with focal length and
            // startup wavelength returned as floats.
            Assert.Equal((UHTSHardwareIdForEEPROM.UHTS600S_VIS, 4711, 600f, 0.4f, 532f, (uint?)32, (uint?)50), (loaded.HardwareID, loaded.SerialNumber, loaded.FocalLength, loaded.GammaRad, loaded.StartupWavelength, loaded.EncoderBitLength, loaded.EncoderResolutionNM));
            Assert.Equal(1000u, loaded.EncoderDiscProperties.EncoderValue_GratingZero);
            var g = loaded.GratingData.Single();
            Assert.Equal((1, grating.Type, 1800f, 0.02f, 0.003f, 601f, 1.01f), (g.GratingIndex0Based, g.Type, g.GratingConstant, g.Offset_AngleRad, g.Delta, g.FocalLength, g.HarmonicDriveCorrectionFactor));
        }
    }
}
