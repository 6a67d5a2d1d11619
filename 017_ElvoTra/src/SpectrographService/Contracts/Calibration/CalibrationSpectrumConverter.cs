/*
 * Turns evaluated calibration spectra into CalibrationSpectrumConfig contract objects: one per
 * spectrum, or for fixed-grating spectra one per peak info. The public entry dispatches on the
 * spectrum's runtime type to a per-type converter. Each converter first checks for a recorded
 * failure; if there is one, it emits a single config holding only raw data, line identity,
 * integration time and the error message. Otherwise MakeSpectrumConfig builds the shared part (XY
 * data, special info, integration time, found peak), the converter adds the peak search pixel
 * range, and FillPeakDeviationBeforeAndAfter attaches the matching before- and after-calibration
 * deviations. The two deviation collections are shared by all spectra and searched again for each
 * peak.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;

namespace ElvoTra.SpectrographService.Contracts.Calibration
{
    public static class CalibrationSpectrumConverter
    {
        public static IEnumerable<CalibrationSpectrumConfig> EvaluatedCalibrationSpectra_To_CalibrationSpectrumConfigs(
          IEnumerable<CalibrationSpectrumBase> evaluatedSpectra,
          IEnumerable<EvaluatedPeakDeviation> peakDeviationsBeforeCalibration,
          IEnumerable<EvaluatedPeakDeviation> peakDeviationsAfterCalibration)
        {
            // ToList forces every conversion to run now, so an unsupported spectrum type throws
            // here rather than when the caller enumerates; the same before and after deviation
            // lists are passed to every spectrum.
            return evaluatedSpectra.SelectMany(spectrum => EvaluatedSpectrum_To_CalibrationSpectrumConfigs(spectrum, peakDeviationsBeforeCalibration, peakDeviationsAfterCalibration)).ToList();

        }
        public static IEnumerable<CalibrationSpectrumConfig> EvaluatedSpectrum_To_CalibrationSpectrumConfigs(
          CalibrationSpectrumBase evaluatedSpectrum,
          IEnumerable<EvaluatedPeakDeviation> peakDeviationsBeforeCalibration,
          IEnumerable<EvaluatedPeakDeviation> peakDeviationsAfterCalibration)
        {
            // The result count depends on the case: UHTS and Acton give a list of one, while fixed
            // grating gives one entry per peak info, which is an empty list if
            // GetPeakInfoForCalibration returns none.
            switch (evaluatedSpectrum)
            {
                case CalibrationSpectrumUHTS uhtsSpectrum:
                    return UHTSSpectrum_To_CalibrationSpectrumConfig(uhtsSpectrum, peakDeviationsBeforeCalibration, peakDeviationsAfterCalibration);

                case CalibrationSpectrumFixedGrating fixedGratingSpectrum:
                    return FixedGratingSpectrum_To_CalibrationSpectrumConfig(fixedGratingSpectrum, peakDeviationsBeforeCalibration, peakDeviationsAfterCalibration);

                case CalibrationSpectrumActon actonSpectrum:
                    return ActonSpectrum_To_CalibrationSpectrumConfig(actonSpectrum, peakDeviationsBeforeCalibration, peakDeviationsAfterCalibration);
                default:
                    // Any other subtype throws NotImplementedException with the runtime type name
                    // in its message.
                    throw new NotImplementedException("Noch keine Umwandlung von " + evaluatedSpectrum.GetType().Name + " nach " + nameof(CalibrationSpectrumConfig));
            }
        }

        private static IEnumerable<CalibrationSpectrumConfig> UHTSSpectrum_To_CalibrationSpectrumConfig(CalibrationSpectrumUHTS uhtsSpectrum, IEnumerable<EvaluatedPeakDeviation> peakDeviationsBeforeCalibration, IEnumerable<EvaluatedPeakDeviation> peakDeviationsAfterCalibration)
        {
            // A failed spectrum short-circuits: no peak lookup or deviation matching is done, and
            // the config comes from the error path alone.
            if (uhtsSpectrum.ExceptionOnFailureOrNull != null)
            {
                var spectrumWithError = CalibrationSpectrumConfigFromSpectrumWithError(uhtsSpectrum);
                return new List<CalibrationSpectrumConfig>() { spectrumWithError };
            }

            var lines = uhtsSpectrum.GetPeakInfoForCalibration();

            // The UHTS path keeps a single peak info; when it is null, MakeSpectrumConfig leaves
            // the peak and emission-line fields unset and no deviation can match.
            var peakInfoUHTS = (PeakInfoFromCalibSpectrumUHTS)lines.SingleOrNull();

            // Only the UHTS special info records the grating position (centre wavelength and
            // stepper steps); the Acton and fixed special infos are created empty.
            var specialInfo = new CalibrationSpectrumSpecialInfoUHTSConfig();
            specialInfo.CenterWavelength = uhtsSpectrum.SpectrographPosition.CenterWavelength.Value;
            specialInfo.StepperMotorPositionSteps = uhtsSpectrum.SpectrographPosition.StepperPosition;

            var spectrumConfig = MakeSpectrumConfig(uhtsSpectrum, peakInfoUHTS, specialInfo);
            // If the range bounds are floating-point, the int cast truncates toward zero, so a
            // bound of 12.7 becomes pixel 12.
            spectrumConfig.PeakSearchRangeStartPixel = (int)uhtsSpectrum.EmissionLineInfo.PeakSearchRange.Min;
            spectrumConfig.PeakSearchRangeEndPixel = (int)uhtsSpectrum.EmissionLineInfo.PeakSearchRange.Max;
            FillPeakDeviationBeforeAndAfter(ref spectrumConfig, peakInfoUHTS, peakDeviationsBeforeCalibration, peakDeviationsAfterCalibration);
            spectrumConfig.Error = uhtsSpectrum.ExceptionOnFailureOrNull?.Message;
            return new List<CalibrationSpectrumConfig>() { spectrumConfig };
        }

        private static IEnumerable<CalibrationSpectrumConfig> FixedGratingSpectrum_To_CalibrationSpectrumConfig(CalibrationSpectrumFixedGrating fixedGratingSpectrum, IEnumerable<EvaluatedPeakDeviation> peakDeviationsBeforeCalibration, IEnumerable<EvaluatedPeakDeviation> peakDeviationsAfterCalibration)
        {
            if (fixedGratingSpectrum.ExceptionOnFailureOrNull != null)
            {
                var spectrumWithError = CalibrationSpectrumConfigFromSpectrumWithError(fixedGratingSpectrum);
                return new List<CalibrationSpectrumConfig>() { spectrumWithError };
            }
            var lines = fixedGratingSpectrum.GetPeakInfoForCalibration();
            // Each peak info becomes its own config sharing the same raw spectrum data, so a
            // spectrum with three lines yields three configs.
            return lines.Select(peakInfo =>
            {
                var spectrumConfig = MakeSpectrumConfig(
                    fixedGratingSpectrum,
                    peakInfo,
                    new CalibrationSpectrumSpecialInfoFixedConfig());

                // The cast assumes fixed-grating spectra only produce
                // PeakInfoFromCalibSpectrumFixed; any other item throws InvalidCastException while
                // the list is built.
                var peakInfoFixed = (PeakInfoFromCalibSpectrumFixed)peakInfo;

                // The search window is centred on the expected pixel: PixelPosition 500 with
                // PixelRange 20 gives start 480 and end 520.
                spectrumConfig.PeakSearchRangeStartPixel = peakInfoFixed.EmissionLineFixed.PixelPosition - peakInfoFixed.EmissionLineFixed.PixelRange;
                spectrumConfig.PeakSearchRangeEndPixel = peakInfoFixed.EmissionLineFixed.PixelPosition + peakInfoFixed.EmissionLineFixed.PixelRange;

                FillPeakDeviationBeforeAndAfter(ref spectrumConfig, peakInfo, peakDeviationsBeforeCalibration, peakDeviationsAfterCalibration);
                spectrumConfig.Error = null;
                return spectrumConfig;
            }).ToList();
        }

        private static IEnumerable<CalibrationSpectrumConfig> ActonSpectrum_To_CalibrationSpectrumConfig(CalibrationSpectrumActon actonSpectrum, IEnumerable<EvaluatedPeakDeviation> peakDeviationsBeforeCalibration, IEnumerable<EvaluatedPeakDeviation> peakDeviationsAfterCalibration)
        {
            if (actonSpectrum.ExceptionOnFailureOrNull != null)
            {
                var spectrumWithError = CalibrationSpectrumConfigFromSpectrumWithError(actonSpectrum);
                return new List<CalibrationSpectrumConfig>() { spectrumWithError };
            }
            var lines = actonSpectrum.GetPeakInfoForCalibration();
            // As for UHTS, a single Acton peak info is kept; a null one leaves the peak fields and
            // deviations unset.
            var peakInfoActon = (PeakInfoFromCalibSpectrumActon)lines.SingleOrNull();

            var spectrumConfig = MakeSpectrumConfig(actonSpectrum, peakInfoActon, new CalibrationSpectrumSpecialInfoActonConfig());
            spectrumConfig.PeakSearchRangeStartPixel = (int)actonSpectrum.EmissionLineInfo.PeakSearchRange.Min;
            spectrumConfig.PeakSearchRangeEndPixel = (int)actonSpectrum.EmissionLineInfo.PeakSearchRange.Max;

            FillPeakDeviationBeforeAndAfter(ref spectrumConfig, peakInfoActon, peakDeviationsBeforeCalibration, peakDeviationsAfterCalibration);
            spectrumConfig.Error = null;
            return new List<CalibrationSpectrumConfig>() { spectrumConfig };
        }

        /// <summary>
        /// Builds the minimal config for a failed spectrum: raw XY data, an empty type-specific
        /// special info, the emission line if known, integration time and the exception message.
        /// </summary>
        private static CalibrationSpectrumConfig CalibrationSpectrumConfigFromSpectrumWithError(CalibrationSpectrumBase aSpectrumWithError)
        {
            CalibrationSpectrumSpecialInfoBaseConfig specialInfo;
            EmissionLineInfoBase lineInfoOrNull = null;
            switch (aSpectrumWithError)
            {
                case CalibrationSpectrumUHTS uhtsSpectrumWithError:
                    lineInfoOrNull = uhtsSpectrumWithError.EmissionLineInfo.LineInfo;
                    specialInfo = new CalibrationSpectrumSpecialInfoUHTSConfig();
                    break;

                case CalibrationSpectrumActon actonSpectrumWithError:
                    lineInfoOrNull = actonSpectrumWithError.EmissionLineInfo.LineInfo;
                    specialInfo = new CalibrationSpectrumSpecialInfoActonConfig();
                    break;

                // Fixed-grating spectra have no single emission line here, so lineInfoOrNull stays
                // null, giving a null EmissionLineID and an EmissionLineNM of 0.0.
                case CalibrationSpectrumFixedGrating _:
                    specialInfo = new CalibrationSpectrumSpecialInfoFixedConfig();
                    break;

                default:
                    throw new Exception("Not Implemented");
            }

            var spectrumConfig = new CalibrationSpectrumConfig(SpectrumWithWavelenghts_SpectrumConfig(aSpectrumWithError.CCDSpectrum), specialInfo);
            spectrumConfig.EmissionLineID = lineInfoOrNull?.EmissionLineID;
            spectrumConfig.EmissionLineNM = lineInfoOrNull?.Wavelength.Value ?? 0.0;
            spectrumConfig.Error = aSpectrumWithError.ExceptionOnFailureOrNull?.Message;
            spectrumConfig.IntegrationTimeSeconds = aSpectrumWithError.IntegrationTime.TotalSeconds;
            return spectrumConfig;
        }

        /// <summary>
        /// Shared by all three converters; the peak search range, deviations and Error are left for
        /// the caller to set afterwards.
        /// </summary>
        private static CalibrationSpectrumConfig MakeSpectrumConfig(CalibrationSpectrumBase aSpectrumBase, PeakInfoFromCalibSpectrumBase peakInfoOrNull, CalibrationSpectrumSpecialInfoBaseConfig aSpecialInfo)
        {
            var spectrumConfig = new CalibrationSpectrumConfig(
                SpectrumWithWavelenghts_SpectrumConfig(aSpectrumBase.CCDSpectrum),
                aSpecialInfo);
            spectrumConfig.IntegrationTimeSeconds = aSpectrumBase.IntegrationTime.TotalSeconds;

            // Without a peak, PeakArea, PeakPixelPosition, PeakWidthPX and the emission-line
            // fields keep whatever values the CalibrationSpectrumConfig constructor gives them.
            if (peakInfoOrNull != null)
            {
                spectrumConfig.PeakArea = peakInfoOrNull.FoundPeakInfo.Area;
                spectrumConfig.PeakPixelPosition = peakInfoOrNull.FoundPeakInfo.FoundAtPixel;
                spectrumConfig.PeakWidthPX = peakInfoOrNull.FoundPeakInfo.WidthInPixels;
                spectrumConfig.EmissionLineID = peakInfoOrNull.EmissionLine.EmissionLineID;
                spectrumConfig.EmissionLineNM = peakInfoOrNull.EmissionLine.Wavelength.Value;
            }
            return spectrumConfig;
        }

        /// <summary>
        /// ToArray copies both sequences into fresh arrays, so the config does not share storage
        /// with the CCD spectrum; wavelengths are stored as double and counts as float.
        /// </summary>
        private static CalibrationSpectrumXYDataConfig SpectrumWithWavelenghts_SpectrumConfig(CCDSpectrumWithWavelengths aSpectrum)
        {
            var daw = new DoubleArrayWrapperConfig(aSpectrum.Wavelengths.ToArray());
            var faw = new FloatArrayWrapperConfig(aSpectrum.CCDCounts.ToArray());
            var specConf = new CalibrationSpectrumXYDataConfig(daw, faw);
            return specConf;
        }

        private static void FillPeakDeviationBeforeAndAfter(
          ref CalibrationSpectrumConfig SpectrumConfig,
          PeakInfoFromCalibSpectrumBase peakInfoOrNull,
          IEnumerable<EvaluatedPeakDeviation> peakDeviationsBeforeCalibration,
          IEnumerable<EvaluatedPeakDeviation> peakDeviationsAfterCalibration)
        {
            // A deviation belongs to a peak when both the emission-line ID and the grating centre
            // wavelength match; the wavelength test uses exact == on the values with no tolerance,
            // and a null peak info matches nothing.
            Func<EvaluatedPeakDeviation, PeakInfoFromCalibSpectrumBase, bool> IsPeakDeviationForPeakInfo = (aPeakDev, aPeakInfoOrNull) => aPeakInfoOrNull != null &&
                                                                                                                                          aPeakDev.EmissionLineID == aPeakInfoOrNull.EmissionLine.EmissionLineID &&
                                                                                                                                          aPeakDev.CenterWavelength.Value == aPeakInfoOrNull.SpectrographPosition.CenterWavelength.Value;

            // Each list is searched for the one deviation matching this peak, which lets the same
            // lists be shared by every spectrum and every peak.
            var peakDeviationBeforeOrNull = peakDeviationsBeforeCalibration.SingleOrNull(peakDev => IsPeakDeviationForPeakInfo(peakDev, peakInfoOrNull));
            var peakDeviationAfterOrNull = peakDeviationsAfterCalibration.SingleOrNull(peakDev => IsPeakDeviationForPeakInfo(peakDev, peakInfoOrNull));

            // A missing deviation leaves DeviationBefore (and DeviationAfter below) as the
            // constructor left it instead of writing an empty deviation.
            if (peakDeviationBeforeOrNull != null)
            {
                var deviationConfigBefore = new CalibrationDeviationConfig();
                deviationConfigBefore.DeviationNM = peakDeviationBeforeOrNull.SpectralDeviation_nm;
                deviationConfigBefore.DeviationCCDPixels = peakDeviationBeforeOrNull.PixelDeviation;
                deviationConfigBefore.DeviationCCDChipMicrons = peakDeviationBeforeOrNull.MicrometerDeviation;
                SpectrumConfig.DeviationBefore = deviationConfigBefore;
            }

            if (peakDeviationAfterOrNull != null)
            {
                var deviationConfigAfter = new CalibrationDeviationConfig();
                deviationConfigAfter.DeviationNM = peakDeviationAfterOrNull.SpectralDeviation_nm;
                deviationConfigAfter.DeviationCCDPixels = peakDeviationAfterOrNull.PixelDeviation;
                deviationConfigAfter.DeviationCCDChipMicrons = peakDeviationAfterOrNull.MicrometerDeviation;
                SpectrumConfig.DeviationAfter = deviationConfigAfter;
            }
        }
    }
}
