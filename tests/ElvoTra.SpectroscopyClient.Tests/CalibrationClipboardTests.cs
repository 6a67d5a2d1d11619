/*
 * Checks CalibrationClipboardParser on a tab-separated UHTS calibration table given as pasted
 * text. A valid table yields its header and, for each grating, the grooves and peak infos. Tables
 * whose content contradicts itself are refused with ElvoTraParseException.
 */
using System.Linq;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;
using Xunit;

namespace ElvoTra.SpectroscopyClient.Tests
{
    public class CalibrationClipboardTests
    {
        /// <summary>
        /// Two grating blocks follow the header. Grating 0 lists two emission wavelengths, each
        /// with a flag and a group index, and two peak rows of stepper position, wavelength and
        /// found pixel; grating 1 lists none.
        /// </summary>
        const string UHTSTable = "[ElvoTraCalibrationImportASCII]\r\nSpectrographType\tUHTS\r\nSpectrographName\tUHTS 300\r\nSerialNumber\t4711\r\nNumberOfGratingsInstalled\t2\r\n\r\nCCDNumberOfPixels\t1600\r\n" +
                                 "GratingIndex\t0\r\nGroovesPerMM\t600\r\nNumberOfEmissionWavelengths\t2\r\n546.07\tTrue\t1\r\n576.96\tFalse\t2\r\nNumberOfPeakInfos\t2\r\n12000\t546.07\t800.25\r\n12500\t576.96\t410.5\r\n" +
                                 "GratingIndex\t1\r\nGroovesPerMM\t1800\r\nNumberOfEmissionWavelengths\t0\r\nNumberOfPeakInfos\t0\r\n";

        [Fact]
        public void A_pasted_UHTS_table_gives_the_header_and_the_peaks_of_each_grating()
        {
            var result = CalibrationClipboardParser.Parse(UHTSTable);

            Assert.Equal(("UHTS 300", CalibrationClipboardParser.SpectrographType.UHTS, "4711", 2, (int?)1600), (result.Header.SpectrographName, result.Header.SpectrographType, result.Header.SerialNumber, result.Header.NumGratings, result.Header.CCDNumPixels));
            Assert.Equal(new int?[] { 600, 1800 }, result.GratingInfos.Select(x => x.GroovesPerMM));
            var peaks = result.GratingInfos.First().UHTSPeakInfos.ToList();
            Assert.Equal(new[] { 800.25, 410.5 }, peaks.Select(x => x.FoundPeakInfo.FoundAtPixel));
            // The second peak row, 12500 / 576.96 / 410.5, supplies the stepper position, and its
            // wavelength links it to the second emission line.
            Assert.Equal(12500, ((UHTSSpectrographPosition)peaks[1].SpectrographPosition).StepperPosition);
            var line = (EmissionLineInfoUHTS)peaks[1].EmissionLine;
            Assert.Equal((576.96, false, 2), (line.Wavelength.Value, line.FixPixelShiftToZero, line.FocalLengthGroupIndex));
        }

        [Fact]
        public void A_table_that_does_not_add_up_is_refused()
        {
            // Each case changes one thing in the valid table: text before the header line, a
            // grating count of 3 with only two blocks, and a peak wavelength of 577 that matches
            // neither listed emission wavelength.
            Assert.Throws<ElvoTraParseException>(() => CalibrationClipboardParser.Parse("some text\n" + UHTSTable));
            Assert.Throws<ElvoTraParseException>(() => CalibrationClipboardParser.Parse(UHTSTable.Replace("NumberOfGratingsInstalled\t2", "NumberOfGratingsInstalled\t3")));
            Assert.Throws<ElvoTraParseException>(() => CalibrationClipboardParser.Parse(UHTSTable.Replace("12500\t576.96", "12500\t577")));
        }
    }
}
