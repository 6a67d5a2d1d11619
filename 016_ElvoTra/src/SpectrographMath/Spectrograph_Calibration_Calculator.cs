/*
 * Computes a spectrograph calibration from calibration spectra and reports how far the peaks lie
 * from where a model predicts them. All peaks are gathered first and split into a calibration set
 * and a verification set. The code then branches on the runtime type of the spectrograph info:
 * UHTS runs a model fit, a constraint check and a separate EEPROM fit; a fixed grating fits a
 * polynomial; Acton fits Czerny-Turner optics. Each branch evaluates peaks against the newly
 * fitted model, and a NonConvergenceException from any fit becomes a
 * SpectrographCalibrationException.
 */
using MathNet.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectrographMath
{
    public static class Spectrograph_Calibration_Calculator
    {
        /// <summary>
        /// calibrationRelevantParams must match the spectrograph type, because the UHTS and fixed
        /// branches cast it and an InvalidCastException follows otherwise. The previous result may
        /// be null, in which case defaults are used.
        /// </summary>
        public static SpectrographCalibrationAndPeakDeviations GetCalibrationAndPeakDeviations(CalibrationRelevantParametersBase calibrationRelevantParams,
                                                                                                      SpectrographCalibration_Result aLastCalibrationResultOrNull,
                                                                                                      Grating grating,
                                                                                                      CCDPixelsInfos ccdPixels,
                                                                                                      SpectrographInfoBase spectrographParameters,
                                                                                                      List<CalibrationSpectrumBase> calibrationSpectra)
        {
            // The flattened list is materialized so that it can be filtered twice without calling
            // GetPeakInfoForCalibration again on every spectrum.
            var peakInfos = calibrationSpectra.SelectMany(spectrum => spectrum.GetPeakInfoForCalibration()).ToList();
            // Only peaks whose emission line is marked UseForCalibration feed the fits. A peak can
            // be in both this set and the verification set.
            var dataForCalibration = new DataForCalibration(grating, spectrographParameters, peakInfos.Where(peakInfo => peakInfo.EmissionLine.UseForCalibration));

            // This plausibility check runs before any fitting, so inconsistent peak positions
            // throw before any fit is attempted.
            dataForCalibration.ThrowWhenFoundPeakPositionDeviationsDifferTooMuch(ccdPixels);
            var peakInfosForVerification = peakInfos.Where(peakInfo => peakInfo.EmissionLine.UseForVerification).ToList();
            // This converter uses the chip's default center. The Acton branch replaces it with one
            // centered on the fitted center pixel.
            IOpticalRangeToPixelConversion PixelConverter = new CCDChip_PixelToDistanceConverter(ccdPixels);
            // These deviations come from each spectrum's own evaluation and do not depend on the
            // new fit. The fixed-grating branch overwrites them.
            var evaluatedSpectraPeakDeviations = calibrationSpectra.SelectMany(spectrum => EvaluatedPeakDeviation.GetPeakDeviationFromEvaluatedSpectrum(spectrum, PixelConverter)).ToList();

            // Only NonConvergenceException is translated here. Constraint violations, cast
            // failures and the NotImplementedException pass through unchanged.
            try
            {
                if (spectrographParameters is UHTSInfo uhtsParams)
                {
                    var uhtsCalibrationParams = (CalibrationRelevantParameters_UHTS)calibrationRelevantParams;
                    // The fit starts from the previous calibration when there is one, or from the
                    // stored defaults otherwise.
                    var currentModel = UHTS_With_Errors_Model.FromCurrentCalibrationOrFromDefaults(grating, aLastCalibrationResultOrNull, uhtsCalibrationParams);
                    var calibrationResult = Spectrograph_Calibration_Calculator.CalculateUHTSCalibration(dataForCalibration.AsUHTSCalibrationData(), currentModel, ccdPixels, uhtsCalibrationParams);

                    // The range check runs before deviations and the EEPROM fit are computed. An
                    // out-of-range fit therefore throws and returns nothing.
                    ThrowIfCalibrationResultDoesNotMatchCalibrationConstraints(uhtsParams.CalibrationStrategy, calibrationResult, uhtsCalibrationParams);
                    ISpectrographPositioning fitModel = UHTS_With_Errors_Model.CalibratedModel(currentModel, calibrationResult);
                    // Harmonic-drive correction needs both the encoder info and the disc
                    // properties. CalculateUHTSCalibration applies the same condition when it
                    // builds hdParams.
                    if (uhtsCalibrationParams.GlobalDefaults.RotationEncoderInfo_OrNULL != null && uhtsCalibrationParams.HDDiscProperties_OrNULL != null)
                    {
                        // The cast relies on CalibratedModel returning a UHTS_With_Errors_Model;
                        // otherwise it throws. The fitted grating step offset feeds the drive
                        // model.
                        fitModel = ((UHTS_With_Errors_Model)fitModel).WithHarmonicDrive(calibrationResult.GratingStepOffset, uhtsCalibrationParams.GlobalDefaults.RotationEncoderInfo_OrNULL, uhtsCalibrationParams.HDDiscProperties_OrNULL);
                    }
                    // Verification peaks are measured against the fitted model, including the
                    // harmonic drive when it was attached.
                    var peakDeviations = GetPeakDeviations(peakInfosForVerification, fitModel, PixelConverter).ToList();

                    // This is a second, independent fit whose start values come from the stored
                    // GratingValues rather than from the result above. Its values are then merged
                    // into the main result.
                    var eepromCalibResult = CalculateUHTSEEPROMCalibration(dataForCalibration.AsUHTSCalibrationData(), ccdPixels, uhtsCalibrationParams);
                    calibrationResult = calibrationResult.WithEEPROMCalibrationValues(eepromCalibResult);

                    return new SpectrographCalibrationAndPeakDeviations(calibrationResult, evaluatedSpectraPeakDeviations, peakDeviations);
                }
                else if (spectrographParameters is FixedInfo fixedParams)
                {
                    // Cast throws if any spectrum is not a fixed-grating spectrum, and Single
                    // throws unless there is exactly one.
                    var spectrum = calibrationSpectra.Cast<CalibrationSpectrumFixedGrating>().Single();

                    // A null previous result falls back to the default polynomial. A previous
                    // result of another type makes the cast throw.
                    var lastCalibrationResultsOrDefaults = (FixedGratingSpectrograph_CalibrationResult)aLastCalibrationResultOrNull
                                                            ?? new FixedGratingSpectrograph_CalibrationResult(((CalibrationRelevantParameters_FixedGrating)calibrationRelevantParams).PolynomialParameters);
                    // The "before" deviations are computed with the previous or default
                    // polynomial, replacing those computed above.
                    evaluatedSpectraPeakDeviations = EvaluatedPeakDeviation.GetPeakDeviationsFromFixedGratingCalibration(spectrum, lastCalibrationResultsOrDefaults, PixelConverter).ToList();

                    var calibrationResult = CalculateFixedGratingCalibration(dataForCalibration.AsFixedGratingCalibrationData());
                    // The same spectrum is evaluated with the new polynomial, so the caller gets
                    // before and after deviations for identical peaks.
                    var peakDeviations = EvaluatedPeakDeviation.GetPeakDeviationsFromFixedGratingCalibration(spectrum, calibrationResult, PixelConverter).ToList();

                    return new SpectrographCalibrationAndPeakDeviations(calibrationResult, evaluatedSpectraPeakDeviations, peakDeviations);
                }
                else if (spectrographParameters is ActonInfo actonParams)
                {
                    // The configured optics, converted from degrees, serve both as defaults for
                    // the constraints and as the fallback start values.
                    var spectrographOpticalData = new CzernyTurnerSpectrographOpticalProperties(actonParams.FocalLengthMM, Angle.FromDegrees(actonParams.GammaGrad), Angle.FromDegrees(actonParams.DeltaGrad), grating.GroovesPerMM);
                    var aktCalibration = spectrographOpticalData;
                    // With no previous Czerny-Turner result, the center pixel starts mid-chip; for
                    // example, 1024 pixels gives 512.
                    double lastCenterPixel = ccdPixels.NumberOfXPixels / 2;

                    // A previous result of any other type fails this match and is ignored, so the
                    // defaults are used.
                    if (aLastCalibrationResultOrNull is CzernyTurnerSpectrograph_CalibrationResult lastCalibration)
                    {
                        aktCalibration = new CzernyTurnerSpectrographOpticalProperties(lastCalibration.FocalLength, lastCalibration.Gamma, lastCalibration.Delta, grating.GroovesPerMM);
                        lastCenterPixel = lastCalibration.CenterPixel;
                    }
                    // The fit starts from aktCalibration, while spectrographOpticalData is passed
                    // separately as the default values for the constraints.
                    var calibrationResult = Spectrograph_Calibration_Calculator.CalculateCzernyTurnerCalibration(dataForCalibration.AsActonCalibrationData(), ccdPixels, lastCenterPixel, aktCalibration, spectrographOpticalData);

                    // The converter is rebuilt at the fitted center pixel so that verification
                    // uses the new center. The earlier evaluated deviations keep the old
                    // converter.
                    PixelConverter = new CCDChip_PixelToDistanceConverter(ccdPixels, calibrationResult.CenterPixel);
                    var spectrographModel = CzernyTurnerSpectrographModel.CzernyTurnerSpectrograph(grating.GroovesPerMM,
                                                                                                   new CzernyTurnerSpectrographOpticalProperties(calibrationResult.FocalLength, calibrationResult.Gamma, calibrationResult.Delta, grating.GroovesPerMM),
                                                                                                   PixelConverter);
                    var peakDeviations = Spectrograph_Calibration_Calculator.GetPeakDeviations(peakInfosForVerification, spectrographModel, PixelConverter).ToList();

                    return new SpectrographCalibrationAndPeakDeviations(calibrationResult, evaluatedSpectraPeakDeviations, peakDeviations);
                }
                else
                {
                    // Any other spectrograph type is rejected. The catch below does not handle
                    // this exception.
                    throw new NotImplementedException("Keine Implementierung für GetCalibrationAndPeakDeviations für " + spectrographParameters.SpectrometerType + " (" + spectrographParameters.DisplayName + ")");
                }
            }
            catch (NonConvergenceException)
            {
                // Only the fixed message is kept; the NonConvergenceException is not attached as
                // an inner exception.
                throw new SpectrographCalibrationException("Calculating a Calibration failed. Fit algorithm did not converge.");
            }
        }

        public static IEnumerable<EvaluatedPeakDeviation> GetPeakDeviations(IEnumerable<PeakInfoFromCalibSpectrumBase> peakInfos, ISpectrographPositioning spectrographPositioning, IOpticalRangeToPixelConversion PixelConverter)
        {
            // ToList evaluates eagerly, so any failure in the deviation calculation surfaces
            // inside the caller's try block.
            return peakInfos.Select(peakInfo => EvaluatedPeakDeviation.GetPeakDeviationFromPeakInfo(peakInfo, spectrographPositioning, PixelConverter)).ToList();
        }
        /// <summary>
        /// Derives the rotation-correction policy and optional harmonic-drive parameters, builds
        /// the fit algorithm over the calibration peaks, and fits within constraints taken from the
        /// current model and the defaults.
        /// </summary>
        public static UHTSSpectrograph_CalibrationResult CalculateUHTSCalibration(TypedDataForCalibration<UHTSInfo, PeakInfoFromCalibSpectrumUHTS> dataForCalibration,
                                                                                  UHTS_With_Errors_Model currentModel,
                                                                                  CCDPixelsInfos pixelInfos,
                                                                                  CalibrationRelevantParameters_UHTS uhtsCalibrationParams)
        {
            var currentSpectrographOpticalParameters = CzernyTurnerSpectrographOpticalProperties.FromUHTSCalibrationRelevantData(uhtsCalibrationParams, dataForCalibration.Grating.GroovesPerMM);

            // Peaks of the same emission line from several spectra collapse to a single entry,
            // based on the line objects' equality.
            var emissionLines = dataForCalibration.PeakInfos.Select(peakInfo => peakInfo.EmissionLineUHTS).Distinct().ToList();

            // Precedence runs from lowest to highest: the first-order flag, then the second-order
            // flag, then an explicit RotationCorrectionOrder, then harmonic drive. For example,
            // both flags true and order None gives SecondOrder; adding harmonic drive resets it to
            // None.
            var calibrationConstraintsPolicy = UHTSRotationCorrectionOrder.None;
            if (dataForCalibration.CalibrationParameters.FitFirstOrderSineCorrection)
            {
                calibrationConstraintsPolicy = UHTSRotationCorrectionOrder.FirstOrder;
            }
            if (dataForCalibration.CalibrationParameters.FitSecondOrderSineCorrection)
            {
                calibrationConstraintsPolicy = UHTSRotationCorrectionOrder.SecondOrder;
            }
            if (uhtsCalibrationParams.RotationCorrectionOrder != UHTSRotationCorrectionOrder.None)
            {
                calibrationConstraintsPolicy = uhtsCalibrationParams.RotationCorrectionOrder;
            }

            HarmonicDriveCorrectionParameter hdParams = null;
            if (uhtsCalibrationParams.HDDiscProperties_OrNULL != null && uhtsCalibrationParams.GlobalDefaults.RotationEncoderInfo_OrNULL != null)
            {
                // Converts the grating offset angle into drive steps: angle divided by 2π, times
                // steps per rotation. For example, π/2 with 4000 steps gives 0.25 × 4000 = 1000.
                hdParams = new HarmonicDriveCorrectionParameter(uhtsCalibrationParams.GratingValues.Offset_AngleRad / 2d / Math.PI * uhtsCalibrationParams.HDDiscProperties_OrNULL.StepsForFullRotation,
                                                                uhtsCalibrationParams.HDDiscProperties_OrNULL.GratingAngleCorrectionFactor,
                                                                new RotationSensorParameters(uhtsCalibrationParams.GlobalDefaults.RotationEncoderInfo_OrNULL, uhtsCalibrationParams.HDDiscProperties_OrNULL));
                // The harmonic-drive model replaces the sine correction, so no sine order is
                // fitted.
                calibrationConstraintsPolicy = UHTSRotationCorrectionOrder.None;
            }

            ISpectrographParameterFitAlgorithm fitParameter = new UHTSParameter_FitAlgorithm(dataForCalibration.Grating.GroovesPerMM, uhtsCalibrationParams.RotationSteps, calibrationConstraintsPolicy, hdParams, pixelInfos, dataForCalibration.PeakInfos);

            var allFitParameters = UHTSFitParameter.GetAllowedFitParameter(dataForCalibration.CalibrationParameters);
            // The current model's parameters, with the center pixel at mid-chip, give the start
            // values. The constraints also take the defaults and the distinct lines into account.
            var constraints = FitParameterConstraints.UHTSFitParameterConstraints_FromCurrentCalibration_AndDefaults(currentModel.GetCurrentFitParameter(pixelInfos.NumberOfXPixels / 2), currentSpectrographOpticalParameters, emissionLines, allFitParameters, calibrationConstraintsPolicy);

            // The cast throws if the fit algorithm returns any other result type.
            return (UHTSSpectrograph_CalibrationResult)fitParameter.GetSpectrographParameterFit(constraints);
        }

        /// <summary>
        /// This variant considers only the first-order sine flag and ignores the second-order flag
        /// and RotationCorrectionOrder. Its start values come from the stored GratingValues rather
        /// than from a model.
        /// </summary>
        private static UHTSSpectrograph_EEPROM_CalibrationResult CalculateUHTSEEPROMCalibration(TypedDataForCalibration<UHTSInfo, PeakInfoFromCalibSpectrumUHTS> dataForCalibration,
                                                                  CCDPixelsInfos pixelInfos,
                                                                  CalibrationRelevantParameters_UHTS uhtsCalibrationParams)
        {
            var currentSpectrographOpticalParameters = CzernyTurnerSpectrographOpticalProperties.FromUHTSCalibrationRelevantData(uhtsCalibrationParams, dataForCalibration.Grating.GroovesPerMM);

            var emissionLines = dataForCalibration.PeakInfos.Select(peakInfo => peakInfo.EmissionLineUHTS).Distinct().ToList();

            var calibrationConstraintsPolicy = UHTSRotationCorrectionOrder.None;
            if (dataForCalibration.CalibrationParameters.FitFirstOrderSineCorrection)
            {
                calibrationConstraintsPolicy = UHTSRotationCorrectionOrder.FirstOrder;
            }

            HarmonicDriveCorrectionParameter hdParams = null;
            if (uhtsCalibrationParams.HDDiscProperties_OrNULL != null && uhtsCalibrationParams.GlobalDefaults.RotationEncoderInfo_OrNULL != null)
            {
                hdParams = new HarmonicDriveCorrectionParameter(uhtsCalibrationParams.GratingValues.Offset_AngleRad / 2d / Math.PI * uhtsCalibrationParams.HDDiscProperties_OrNULL.StepsForFullRotation,
                                                                uhtsCalibrationParams.HDDiscProperties_OrNULL.GratingAngleCorrectionFactor,
                                                                new RotationSensorParameters(uhtsCalibrationParams.GlobalDefaults.RotationEncoderInfo_OrNULL, uhtsCalibrationParams.HDDiscProperties_OrNULL));
                calibrationConstraintsPolicy = UHTSRotationCorrectionOrder.None;
            }

            ISpectrographParameterFitAlgorithm fitParameter = new UHTSParameter_EEPROM_FitAlgorithm(dataForCalibration.Grating.GroovesPerMM, uhtsCalibrationParams.RotationSteps, calibrationConstraintsPolicy, hdParams, pixelInfos, dataForCalibration.PeakInfos);

            // The start values are the stored focal length, gamma, delta, offset angle and
            // first-order sine amplitude and phase, with the center pixel placed mid-chip.
            var eepromFitParameter = new UHTSFitParameter_EEPROM(uhtsCalibrationParams.GratingValues.FocalLength,
                                                                 Angle.FromRad(uhtsCalibrationParams.GratingValues.GammaRad),
                                                                 pixelInfos.NumberOfXPixels / 2,
                                                                 Angle.FromRad(uhtsCalibrationParams.GratingValues.Delta),
                                                                 uhtsCalibrationParams.GratingValues.Offset_AngleRad,
                                                                 new SinusError_EEPROMImplementation(uhtsCalibrationParams.GratingValues.SineAmplitude_1stOrder, uhtsCalibrationParams.GratingValues.SinePhase_1stOrder));

            var allFitParameters = UHTSFitParameter_EEPROM.GetAllowedFitParameter(dataForCalibration.CalibrationParameters);
            var constraints = FitParameterConstraints.UHTS_EEPROMParameter_Constraints(eepromFitParameter, currentSpectrographOpticalParameters, emissionLines, allFitParameters, calibrationConstraintsPolicy);

            return (UHTSSpectrograph_EEPROM_CalibrationResult)fitParameter.GetSpectrographParameterFit(constraints);
        }

        /// <summary>
        /// Rejects a UHTS fit that strays too far from the global defaults: focal length within
        /// ±10, gamma within ±5°, and delta only in multi-mode. In single-mode the lookup tables
        /// must also agree with each other. Other strategies get only the focal-length and gamma
        /// checks.
        /// </summary>
        public static void ThrowIfCalibrationResultDoesNotMatchCalibrationConstraints(CalibrationStrategy strategy, UHTSSpectrograph_CalibrationResult calibrationResult, CalibrationRelevantParameters_UHTS calibrationRelevantParams)
        {
            // Prüfung gegen Defaultwerte
            var DefaultFocalLength = calibrationRelevantParams.GlobalDefaults.FocalLength;

            // Bounds are inclusive. For example, a default of 300 accepts 290 through 310, while
            // 310.5 throws.
            bool IsFocalLengthDeviationTooMuch(double f) => f < DefaultFocalLength - 10 || f > DefaultFocalLength + 10;

            if (IsFocalLengthDeviationTooMuch(calibrationResult.CTCalibration.FocalLength))
            {
                throw new SpectrographCalibrationException($"Focal-Length deviation is too much: Default: {DefaultFocalLength}, calibrated: {calibrationResult.CTCalibration.FocalLength}");
            }

            // 5° is about 0.0873. It is used as radians against the radian defaults GammaRad and
            // DeltaRad.
            var DeviationInRad = (double)Angle.FromDegrees(5);
            var DefaultGamma = calibrationRelevantParams.GlobalDefaults.GammaRad;

            // Both Gamma.Value and the explicit double cast are compared against the radian
            // default.
            if (calibrationResult.CTCalibration.Gamma.Value < DefaultGamma - DeviationInRad ||
                (double)calibrationResult.CTCalibration.Gamma > DefaultGamma + DeviationInRad)
            {
                throw new SpectrographCalibrationException($"Gamma deviation is too much: Default: {Angle.FromRad(DefaultGamma)}, calibrated: {calibrationResult.CTCalibration.Gamma}");
            }

            if (strategy == CalibrationStrategy.UHTS_MultiMode)
            {
                var DefaultDelta = calibrationRelevantParams.GlobalDefaults.DeltaRad;

                if ((double)calibrationResult.CTCalibration.Delta < DefaultDelta - DeviationInRad ||
                    (double)calibrationResult.CTCalibration.Delta > DefaultDelta + DeviationInRad)
                {
                    throw new SpectrographCalibrationException($"Delta deviation is too much: Default: {Angle.FromRad(DefaultDelta)}, calibrated: {calibrationResult.CTCalibration.Delta}");
                }
            }
            else if (strategy == CalibrationStrategy.UHTS_SingleMode)
            {
                // Prüfung LUTs untereinander

                if (calibrationResult.FocalLengthLUT.Any(f => IsFocalLengthDeviationTooMuch(f.Value)))
                {
                    // Every LUT entry is listed with three decimals, so that the entries out of
                    // range can be seen.
                    throw new SpectrographCalibrationException($"Focal-Length LUT deviation is too much: Default: {DefaultFocalLength}, calibrated: {String.Join(", ", calibrationResult.FocalLengthLUT.Select(wldepVal => wldepVal.Value.ToStringInvariant("f3")))}");
                }

                // An empty FocalLengthLUT passes the Any check above, but Max then throws
                // InvalidOperationException.
                var maxFocus = calibrationResult.FocalLengthLUT.Select(wldepVal => wldepVal.Value).Max();
                var minFocus = calibrationResult.FocalLengthLUT.Select(wldepVal => wldepVal.Value).Min();

                // Checks the spread across the table. For example, 303.5 and 297.0 differ by 6.5,
                // which throws.
                if (maxFocus - minFocus > 6)
                {
                    throw new SpectrographCalibrationException($"Focal-Length LUT internal deviation is too much: " + maxFocus.ToStringInvariant("f3") + " - " + minFocus.ToStringInvariant("f3") + " > 6");
                }

                // At least two entries are needed to form neighbor differences; shorter tables
                // skip this check.
                if (calibrationResult.PixelShiftLUT.Count >= 2)
                {
                    // Absolute neighbor differences are scaled by 1000, so the 300 threshold
                    // matches the µm in the message. For example, 0.12 and 0.45 give 0.33, scaled
                    // to 330, which throws.
                    var diffs = Enumerable.Range(1, calibrationResult.PixelShiftLUT.Count - 1).Select(idx => calibrationResult.PixelShiftLUT[idx].Value - calibrationResult.PixelShiftLUT[idx - 1].Value).Select(Math.Abs).Select(x => x * 1000).ToList();

                    if (diffs.Any(x => x > 300))
                    {
                        throw new SpectrographCalibrationException($"Pixel-Shift LUT internal deviation is too much: Difference between two Pixel-Shifts is > 300µm");
                    }
                }
            }
        }

        private static FixedGratingSpectrograph_CalibrationResult CalculateFixedGratingCalibration(TypedDataForCalibration<FixedInfo, PeakInfoFromCalibSpectrumFixed> dataForCalibration)
        {
            // The UseForCalibration filter here repeats the caller's filter. Each line's known
            // wavelength is paired with the pixel where its peak was found.
            var detectedEmissionLines = dataForCalibration.PeakInfos.Where(peakInfo => peakInfo.EmissionLineFixed.UseForCalibration).Select(detectedPeakInfo => new WavelengthAtPixel(detectedPeakInfo.EmissionLineFixed.Wavelength, detectedPeakInfo.FoundPeakInfo.FoundAtPixel)).ToList();
            // The polynomial order comes from the calibration parameters, and the resulting
            // factors become the new result.
            var result = Fixed_Grating_Model.CalculateCalibrationParameters(dataForCalibration.CalibrationParameters.OrderOfPolynomial, detectedEmissionLines);

            return new FixedGratingSpectrograph_CalibrationResult(result.PolynomialFactors);
        }

        private static CzernyTurnerSpectrograph_CalibrationResult CalculateCzernyTurnerCalibration(TypedDataForCalibration<ActonInfo, PeakInfoFromCalibSpectrumActon> dataForCalibration,
                                                                                                   CCDPixelsInfos pixelInfos,
                                                                                                   double calibratedCenterPixel,
                                                                                                   CzernyTurnerSpectrographOpticalProperties currentCalibration,
                                                                                                   CzernyTurnerSpectrographOpticalProperties defaultValues)
        {
            ISpectrographParameterFitAlgorithm fitParameter = new CzernyTurnerParameter_FitAlgorithm(dataForCalibration.Grating.GroovesPerMM, pixelInfos, dataForCalibration.PeakInfos);

            // The constraints come from the last center pixel, the current optics as start values,
            // and the configured optics as defaults.
            var constraints = FitParameterConstraints.ActonFitParameterConstraints_FromCurrentCalibrations_AndDefaults(calibratedCenterPixel, currentCalibration, defaultValues);

            // The cast throws if the fit returns any result type other than a Czerny-Turner
            // result.
            return (CzernyTurnerSpectrograph_CalibrationResult)fitParameter.GetSpectrographParameterFit(constraints);
        }
    }
}
