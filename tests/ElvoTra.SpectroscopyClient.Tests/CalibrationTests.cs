/*
 * Exercises the fixed-grating calibration from measurement to storage, and the export of stored
 * calibrations. A simulated camera renders five neon lines through a grating with a known
 * quadratic pixel-to-wavelength polynomial. The integration time is optimized, and each line's
 * peak is found by centre of mass in a window around its expected pixel. CreateCalibrationData
 * must fit back the known polynomial, which must survive a save and load. The export test stores
 * several calibrations under a unique spectrograph name and checks which files the ZIP holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;
using ElvoTra.SpectrumEvaluation;
using ElvoTra.SpectrumGeneration;
using ElvoTra.Base.Tests;
using Xunit;

namespace ElvoTra.SpectroscopyClient.Tests
{
    public class CalibrationTests
    {
        static readonly CCDPixelsInfos Pixels = new CCDPixelsInfos(1024, 1, 26, 26);
        /// <summary>
        /// Coefficients of wavelength = 500 + 0.1 px + 1e-5 px² in nm. Pixel 1023 maps to about
        /// 612.8 nm, so all five lines fall on the 1024 pixels.
        /// </summary>
        static readonly double[] Truth = { 500.0, 0.1, 1e-5 };
        static readonly double[] LineWavelengths = { 510, 530, 555, 580, 600 };

        /// <summary>
        /// Built anew at each access from a one-row CSV, giving 30000 counts as target peak height
        /// and 2 accumulations, both read by the measurement below.
        /// </summary>
        static FixedInfo Info => CSVLoader.LoadCSV<FixedInfo>("SpectrometerType;DisplayName;CalibrationStrategy;OrderOfPolynomial;GratingName;GroovesPerMM;AutoIntensityMaxCCDCts;NumberOfAccumulations;MinimumIntensityforPeakFind;NumberOfCCDPixels;SizeOfCCDPixels\n" +
                                                                "Fixed785;Fixed;Polynom_Fitting;2;G1200;1200;30000;2;100;1024;26\n").Single();

        /// <summary>
        /// The camera (017's SpectralCameraModel) sees the lines through a fixed grating of known
        /// polynomial; each spectrum is taken at the integration time asked for, with noise.
        /// </summary>
        static GetSpectrumWithIntegrationTime GeneratedCamera(SpectrographPosition aPosition)
        {
            // Signal strengths rise by 30000 per line, from 100000 at 510 nm to 220000 at 600 nm,
            // so the 600 nm line is the strongest.
            var lines = SpectralLine.SpectralLinesFromEmissionLinesCSV(CSVLoader.LoadCSV<EmissionLineCSV>("EmissionLineID;AtomName;LevelOfIonization;WavelengthNM;SignalStrengthNIST;SearchRangeNM;Usage;Order\n" +
                string.Concat(LineWavelengths.Select((wl, i) => FormattableString.Invariant($"L{i};Ne;I;{wl};{100000 + 30000 * i};2;Cal;1\n")))), new[] { 1 }, TimeSpan.FromSeconds(1)).ToList();
            var camera = new SpectralCameraModel(Pixels, new CCDProperties(2, 4, 100));
            ISpectralDispersion grating = new FixedGrating_Dispersion(new PolynomialParameter(Truth), 1024);
            // The cancellation token and background arguments are ignored; the requested number of
            // spectra is generated and merged with the given accumulation strategy.
            return (time, accumulations, strategy, ct, background) => Task.FromResult(strategy.AccumulateSpectrum(Enumerable.Range(0, accumulations)
                .Select(_ => camera.GetSpectrumFromLines(time, 1, lines, grating, aPosition, new SpectralPeakWidthProvider_FixedPeakWidth(3), true).ToArray()).ToList()).ToSpectrumWithIntegrationTime(time));
        }

        [Fact]
        public async Task The_lines_of_a_generated_spectrum_give_back_the_grating_model_and_the_result_is_saved_and_loaded()
        {
            // The fixed-grating measurement of CalibrationSpectraCollector, with its settings:
            // integration time raised until the highest line reaches AutoIntensityMaxCCDCts, each
            // line then evaluated around its expected pixel by its centre of mass.
            var position = new SpectrographPosition(new Wavelength(551.2));
            // Brute-force search for the pixel whose polynomial wavelength lies nearest. For 510
            // nm this solves 1e-5 px² + 0.1 px - 10 = 0, giving px ≈ 99.
            var expectedPixels = LineWavelengths.Select(wl => Enumerable.Range(0, 1024).OrderBy(px => Math.Abs(Truth[0] + Truth[1] * px + Truth[2] * px * px - wl)).First()).ToList();
            // Each line is expected 3 pixels off its true pixel with a range of 15, so the window
            // from px - 12 to px + 18 still holds the peak.
            var lineInfos = LineWavelengths.Zip(expectedPixels, (wl, px) => new EmissionLineInfoFixed("L" + wl, new Wavelength(wl), 2, true, true, px + 3, 15)).ToList();
            var optimizer = new OptimizeIntegrationTimeForAbsoluteMaximumPeakHeight(TimeSpan.FromSeconds(15), (float)Info.AutoIntensityMaxCCDCts);
            var provider = new SpectrumProviderWithIntegrationTimeOptimizer(GeneratedCamera(position), Info.NumberOfAccumulations, new Accumulate_Spectra_without_Highest_Pixel_Values(), null, optimizer);
            var measured = await provider.GetSpectrumAtOptimizedTime(position.CenterWavelength, new DoubleRange(0, 1023), CancellationToken.None);
            var peaks = lineInfos.Select(line => new PeakInfoFromCalibSpectrumFixed(line, position,
                measured.EvaluateCalibrationSpectrumWithinRange(new DoubleRange(line.PixelPosition - line.PixelRange, line.PixelPosition + line.PixelRange), optimizer.MaximumAcceptablePeakHeight, SpectrumEvaluationFunctions.LocalNoiseCalculator_MedianNoiseInRange).ToDetectedPeakInfo_UsingCenterOfMass(),
                line.PixelPosition)).ToList();
            // A rough linear axis, 499 + 0.1 px, matching the start parameters given to
            // CreateCalibrationData; the fit has to move from it to Truth.
            var wavelengths = Enumerable.Range(0, 1024).Select(px => 499 + 0.1 * px);
            var spectrum = new CalibrationSpectrumFixedGrating(new CCDSpectrumWithWavelengths(wavelengths, measured.Spectrum), measured.IntegrationTime, peaks);

            // A fresh GUID in the spectrograph name keeps this calibration apart from other
            // entries in the shared store, so Single finds only this one.
            var identifier = new CalibrationIdentifierConfig("Spec " + Guid.NewGuid(), "CCD1", 1, 1200);
            var config = ElvoTra.SpectroscopyClient.SpectrographCalibration.SpectrographCalibration.CreateCalibrationData(CalibrationType.Calibration, identifier, new CalibrationRelevantParameters_FixedGrating(new[] { 499.0, 0.1 }, 1024), null,
                new Grating(GratingType.Grating, GratingNr.One, 1200, "G1200"), Pixels, 26, "Generated camera", Info, new List<CalibrationSpectrumBase> { spectrum });
            Assert.Null(config.CalibrationCalculationError);
            AssertTruth(((FixedGratingCalibrationResultConfig)config.CalibrationResult).PolynomValues);

            CalibrationDataLoaderSaver.AddCalibrationAndSave(config);
            var entry = CalibrationDataLoaderSaver.GetConfigsWithIdentifier(identifier, CalibrationDataLoaderSaver.LoadAllEntries().Entries).Single();
            Assert.True(entry.CalibrationSuccessful);
            var loaded = CalibrationDataLoaderSaver.LoadCalibrationIfFileExists(entry.FileNameHash);
            AssertTruth(((FixedGratingCalibrationResultConfig)loaded.CalibrationResult).PolynomValues);
            // Peak pixel positions must match after rounding both sides to 9 decimals.
            Assert.Equal(config.Spectra.Select(x => Math.Round(x.PeakPixelPosition, 9)), loaded.Spectra.Select(x => Math.Round(x.PeakPixelPosition, 9)));
        }

        [Fact]
        public void The_export_zips_the_newest_calibration_of_each_grating()
        {
            var spectrograph = "Spec " + Guid.NewGuid();
            // Saves one configuration for the given grating, type and day, with an optional
            // calculation error, and returns it.
            CalibrationDataConfig Save(int aGrating, CalibrationType aType, int aDay, string aErrorOrNull)
            {
                var config = new CalibrationDataConfig(new CalibrationIdentifierConfig(spectrograph, "CCD1", aGrating, 600), "Camera", "Fixed785", "Fixed", "G600", null) { Type = aType, CalibrationCalculationError = aErrorOrNull };
                config.DateTimeConfig.DateTime = new DateTime(2026, 1, aDay);
                CalibrationDataLoaderSaver.AddCalibrationAndSave(config);
                return config;
            }
            // Grating 1 gets calibrations on days 1 and 2 and a failed verification on day 3;
            // grating 2 gets one calibration on day 1.
            Save(1, CalibrationType.Calibration, 1, null);
            Save(1, CalibrationType.Calibration, 2, null);
            Save(1, CalibrationType.Verification, 3, "Peak not found");
            Save(2, CalibrationType.Calibration, 1, null);
            // Sorted by grating, then by date, the hashes are grating 1 days 1, 2 and 3, then
            // grating 2 day 1.
            var hashes = CalibrationDataLoaderSaver.LoadAllEntries().Entries.Where(x => x.Identifier.SpectrographIdentifier == spectrograph).OrderBy(x => x.Identifier.GratingNumberBased1).ThenBy(x => x.DateTimeConfig.DateTime).Select(x => x.FileNameHash).ToList();

            var zipFile = Path.Combine(Path.GetTempPath(), CalibrationDataExporter.CreateZIPFileNameWithDate());
            CalibrationDataExporter.CreateZIPFromAllNewestGratings(zipFile, new SilentProgress());

            using (var zip = ZipFile.OpenRead(zipFile))
            {
                var names = zip.Entries.Select(x => x.Name).ToList();
                Assert.Contains(Path.GetFileName(CalibrationDataLoaderSaver.ConfigIndexFileName), names);
                // Only grating 1's day-1 calibration stays out. Its day-2 calibration, the failed
                // day-3 verification and grating 2's calibration are all exported, beside the
                // index file.
                Assert.Equal(new[] { false, true, true, true }, hashes.Select(x => names.Contains(x)));
            }
            File.Delete(zipFile);
        }


        /// <summary>
        /// The decimal places scale with each coefficient's size: 2 for the offset, 4 for the slope
        /// and 7 for the quadratic term.
        /// </summary>
        static void AssertTruth(IList<double> aPolynomial)
        {
            Assert.Equal(Truth[0], aPolynomial[0], 2);
            Assert.Equal(Truth[1], aPolynomial[1], 4);
            Assert.Equal(Truth[2], aPolynomial[2], 7);
        }
    }
}
