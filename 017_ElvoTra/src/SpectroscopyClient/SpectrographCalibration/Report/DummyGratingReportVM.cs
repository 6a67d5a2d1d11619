/*
 * Builds a fully populated GratingReportVM from hand-written calibration data without loading any
 * files. The getter assembles a CalibrationDataConfig with general fields, a list of spectra and a
 * UHTS calibration result. It passes that config to GratingReport together with a two-item list of
 * the same config and takes back the report's VM. Before returning, it selects the first spectrum
 * of that VM. DummyReportDisplayerVM takes all of its entries from here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    /// <summary>
    /// Holds no state; its only member is a getter that rebuilds the whole object graph on every
    /// read.
    /// </summary>
    internal static class DummyGratingReportVM
    {
        /// <summary>
        /// Every read constructs new configs, a new GratingReport and a new VM, so two reads give
        /// two independent view models stamped by separate DateTime.Now calls; a caller wanting one
        /// shared instance must read it once, as DummyReportDisplayerVM does.
        /// </summary>
        public static GratingReportVM Dummy
        {
            get
            {
                #region  === Dummy input data ====================================================================

                #region Create Dummy CalibrationDataConfig -----------

                // The identifier is a default CalibrationIdentifierConfig and the four strings are
                // descriptive labels only; the calculation error text is set even though a result
                // is attached further down, so the dummy carries both an error message and a
                // result.
                var dummyDataConfig = new CalibrationDataConfig(new CalibrationIdentifierConfig(),
                                                                "Andor DU4753V-23",
                                                                "UHTS400 Vis",
                                                                "UHTS400 Vis",
                                                                "G1 300g/mm BLZ 500",
                                                                new CalibrationDataSpecialInfoUHTSConfig())
                {
                    // General info
                    CalibrationCalculationError = "Calculation Error: Algorithm had some problem with calculation",
                    CCDNumPixelsX = 1024,
                    CCDPixelSizeXMicrons = 1.42,
                    DateTimeConfig = new ElvoTraDateTimeConfig(DateTime.Now),
                    Type = CalibrationType.Calibration
                };

                #endregion


                #region Create CalibrationSpectrumConfigs -----------

                // Spectra starts empty here and must exist before the Add calls at the end of this
                // region.
                dummyDataConfig.Spectra = new List<CalibrationSpectrumConfig>();

                // normal dummy data
                var dummyXValues = new DoubleArrayWrapperConfig(new[] { 1.0, 2, 3, 4, 5 });
                // The float y-values pair with the double x-values above; both arrays hold five
                // points, so each x has a matching y.
                var dummyYValues = new FloatArrayWrapperConfig(new[] { 4.0f, 8, 5, 3, 9 });
                // This one XY data object is handed to all three spectra, so they share the same
                // instance and the same curve.
                var dummyData    = new CalibrationSpectrumXYDataConfig(dummyXValues, dummyYValues);

                // 1st
                var calibrationSpectrumDummyData0 = new CalibrationSpectrumConfig(dummyData, new CalibrationSpectrumSpecialInfoUHTSConfig())
                {
                    EmissionLineID = "EL_12423_2323",
                    EmissionLineNM = 423.12345,
                    IntegrationTimeSeconds = 42.42,
                    PeakPixelPosition = 99.1234,
                    PeakWidthPX = 1.3456,
                    PeakArea = 42,
                    DeviationBefore = new CalibrationDeviationConfig()
                    {
                        DeviationNM = 0.123456,
                        DeviationCCDPixels = 1.23456,
                        DeviationCCDChipMicrons = 0.0123456
                    },
                    DeviationAfter = new CalibrationDeviationConfig()
                    {
                        DeviationNM = 0.123456,
                        DeviationCCDPixels = 1.23456,
                        DeviationCCDChipMicrons = 0.0123456
                    }
                };

                // 2nd
                var calibrationSpectrumDummyData1 = new CalibrationSpectrumConfig(dummyData, new CalibrationSpectrumSpecialInfoUHTSConfig())
                {
                    EmissionLineID = "EL_12423_5555",
                    EmissionLineNM = 842.12345,
                    IntegrationTimeSeconds = 42.42,
                    PeakPixelPosition = 1023.1234,
                    PeakWidthPX = 4.3456,
                    PeakArea = 52,
                    DeviationBefore = new CalibrationDeviationConfig()
                    {
                        DeviationNM = 5.123456,
                        DeviationCCDPixels = 6.23456,
                        DeviationCCDChipMicrons = 7.0123456
                    },
                    DeviationAfter = new CalibrationDeviationConfig()
                    {
                        DeviationNM = 8.123456,
                        DeviationCCDPixels = 9.23456,
                        DeviationCCDChipMicrons = 10.0123456
                    }
                };

                // 3rd
                var calibrationSpectrumDummyData2 = new CalibrationSpectrumConfig(dummyData, new CalibrationSpectrumSpecialInfoUHTSConfig())
                {
                    EmissionLineID = "EL_12423_5555",
                    EmissionLineNM = 842.12345,
                    IntegrationTimeSeconds = 42.42,
                    PeakPixelPosition = 20,
                    PeakWidthPX = 2.3456,
                    PeakArea = 85,
                    DeviationBefore = new CalibrationDeviationConfig()
                    {
                        DeviationNM = -1.123456,
                        DeviationCCDPixels = -1.23456,
                        DeviationCCDChipMicrons = -1.0123456
                    },
                    DeviationAfter = new CalibrationDeviationConfig()
                    {
                        DeviationNM = -2.123456,
                        DeviationCCDPixels = -2.23456,
                        DeviationCCDChipMicrons = -2.0123456
                    }
                };

                // add together
                dummyDataConfig.Spectra.Add(calibrationSpectrumDummyData0);
                // Spectra ends with four entries in this order: the first spectrum, added on the
                // line above and again here, then the second, then the third.
                dummyDataConfig.Spectra.Add(calibrationSpectrumDummyData0);
                // The peak positions 99.1, 1023.1 and 20 all lie inside the 0 to 1023 range given
                // by CCDNumPixelsX = 1024, the second one close to the upper end.
                dummyDataConfig.Spectra.Add(calibrationSpectrumDummyData1);
                // The third spectrum reuses the second's emission line ID and wavelength, but its
                // deviations before and after are negative.
                dummyDataConfig.Spectra.Add(calibrationSpectrumDummyData2);

                #endregion


                #region Create SpectrographCalibrationResult -----------

                // The result is the UHTS variant, matching the UHTS special-info objects given to
                // the data config and to each spectrum; CzernyTurnerResult is written through
                // directly, so the constructor must already have created it.
                var dummyCalibrationResult = new UHTSSpectrographCalibrationResultConfig();

                // czerny turner parameters
                dummyCalibrationResult.CzernyTurnerResult.CenterPixel   = 511.123456;
                // Angles are in radians. CenterPixel just above, 511.12, sits near the midpoint of
                // the 1024-pixel row, whose exact centre is 511.5.
                dummyCalibrationResult.CzernyTurnerResult.DeltaRad      = 2.34567;
                dummyCalibrationResult.CzernyTurnerResult.GammaRad      = 1.234567;
                dummyCalibrationResult.CzernyTurnerResult.FocalLengthMM = 300.123456;

                // correction factors
                dummyCalibrationResult.FieldDistortionCorrectionCubicFactor = 1.2345;
                dummyCalibrationResult.FieldDistortionCorrectionSquareFactor = 1.2345;
                dummyCalibrationResult.GratingStepOffset                    = 42.12345;
                // Five identical sine parameter entries are built as an array and converted with
                // ToList, because the property takes a List.
                dummyCalibrationResult.SineParameters                       = new[]
                {
                    new SineParameterConfig { AmplitudeRad = 1.234, PhaseSteps = 1.234 },
                    new SineParameterConfig { AmplitudeRad = 1.234, PhaseSteps = 1.234 },
                    new SineParameterConfig { AmplitudeRad = 1.234, PhaseSteps = 1.234 },
                    new SineParameterConfig { AmplitudeRad = 1.234, PhaseSteps = 1.234 },
                    new SineParameterConfig { AmplitudeRad = 1.234, PhaseSteps = 1.234 }
                }.ToList();

                // look up tables
                dummyCalibrationResult.FocalLengthLUT = new List<WavelengthDependentValueConfig>
                {
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 }
                };

                // Both look-up tables hold fifteen identical points, each with value 123 at
                // 1234.12345 nm, so neither covers a range of wavelengths; the two lists are
                // separate instances.
                dummyCalibrationResult.PixelShiftLUT = new List<WavelengthDependentValueConfig>
                {
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 },
                    new WavelengthDependentValueConfig { Value = 123, WavelengthNM = 1234.12345 }
                };


                // The result is attached only after all of its fields are filled, so the data
                // config carries both spectra and result by the time it is handed to
                // GratingReport.
                dummyDataConfig.CalibrationResult = dummyCalibrationResult;

                #endregion


                #endregion

                // The comparison list holds the same dummy config twice and goes in as
                // GratingReport's second argument, the position where ReportDisplayer passes every
                // loaded config.
                var dummyOldData = new List<CalibrationDataConfig> { dummyDataConfig ,dummyDataConfig};

                // true sits where ReportDisplayer passes LicenseProvider.SupportLicenseAvailable,
                // so the dummy is built as if that flag were set.
                GratingReportVM vm = new GratingReport(dummyDataConfig, dummyOldData, true).VM;
                // First() throws InvalidOperationException when vm.Spectra is empty, so the getter
                // depends on the report producing at least one spectrum from the config above.
                vm.SelectedSpectrum     = vm.Spectra.First();
                return vm;
            }
        }
    }
}
