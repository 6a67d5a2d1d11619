/*
 * Holds the names of the parameters to fit together with a first guess and lower and upper limit
 * sets. The constructor is private, so instances come only from the factory methods for the Acton,
 * UHTS and UHTS EEPROM models. Each factory starts its first guess from the current calibration.
 * The limits are built as fixed offsets around either the default optical properties or the
 * current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectrographMath
{
    public class FitParameterConstraints
    {
        public readonly IReadOnlyList<FitParameterName> ParametersToFit;
        public readonly IFitParameterCollection FirstGuess;
        public readonly IFitParameterCollection LowerLimits;
        public readonly IFitParameterCollection UpperLimits;
        private FitParameterConstraints(IEnumerable<FitParameterName> parametersToFit, IFitParameterCollection firstGuess, IFitParameterCollection lowerLimits, IFitParameterCollection upperLimits)
        {
            // Copies the names into a read-only list.
            ParametersToFit = parametersToFit.ToList().AsReadOnly();
            FirstGuess = firstGuess;
            LowerLimits = lowerLimits;
            UpperLimits = upperLimits;
        }

        /// <summary>
        /// Fits all Czerny-Turner parameters. The first guess comes from the current calibration.
        /// The limits come from the defaults: gamma ±5°, center pixel ±50, delta ±10° and focal
        /// length ±20.
        /// </summary>
        public static FitParameterConstraints ActonFitParameterConstraints_FromCurrentCalibrations_AndDefaults(double aCameraCenterPixel, CzernyTurnerSpectrographOpticalProperties currentCalibration, CzernyTurnerSpectrographOpticalProperties defaultValues)
        {
            var firstGuess = CzernyTurnerFitParameter.FromCenterPixel_And_OpticalProperties(aCameraCenterPixel, currentCalibration);

            // Example: a default gamma of 10° gives a gamma range of 5° to 15°.
            var lowerLimit = new CzernyTurnerFitParameter(defaultValues.Gamma - Angle.FromDegrees(5), aCameraCenterPixel - 50, (PhysicalProperty)(defaultValues.Delta - Angle.FromDegrees(10)), defaultValues.FocalLength - 20);
            var upperLimit = new CzernyTurnerFitParameter(defaultValues.Gamma + Angle.FromDegrees(5), aCameraCenterPixel + 50, (PhysicalProperty)(defaultValues.Delta + Angle.FromDegrees(10)), defaultValues.FocalLength + 20);

            return new FitParameterConstraints(CzernyTurnerFitParameter.AllFitParameters, firstGuess, lowerLimit, upperLimit);
        }

        public static FitParameterConstraints UHTSFitParameterConstraints_FromCurrentCalibration_AndDefaults(UHTSFitParameter currentFitParameter, CzernyTurnerSpectrographOpticalProperties ctDefaults, IEnumerable<EmissionLineInfoUHTS> calibrationLines, IEnumerable<FitParameterName> allowedFitParameter, UHTSRotationCorrectionOrder sinusCorrectionOrder)
        {
            // Returns the dictionary value for the wavelength, or the default when that wavelength
            // is missing.
            WavelengthDependentValue WLDepValueFromDictOrDefault(Wavelength aWL, IReadOnlyDictionary<Wavelength, double> aDict, double aDefault) => new WavelengthDependentValue(aWL, (aDict.ContainsKey(aWL) ? aDict[aWL] : aDefault));
            SineParameter GetSineParameterDefaults(int order)
            {
                // Orders count from 1, hence the index order - 1. Orders beyond the stored list
                // start at amplitude 1e-6 and phase 100. Stored values are raised to at least
                // those numbers, so a stored amplitude of 0 becomes 1e-6.
                return currentFitParameter.SineCorrectionParameters.Count < order ? new SineParameter(0.000001, 100) : new SineParameter(Math.Max(currentFitParameter.SineCorrectionParameters[order - 1].Amplitude_Rad, 0.000001), Math.Max(currentFitParameter.SineCorrectionParameters[order - 1].Phase_Steps, 100));
            }
            const double allowedFocalLengthDeviation_mm = 10; // there is no actual physical reason for 10. it is just an arbitray value to be able to actually find a value for the emission lines
            // Delta starts at zero unless Delta is among the allowed fit parameters, in which case
            // the current value is used.
            Angle DeltaDefaultValueIfNotAllowed = Angle.Zero; 
            if (allowedFitParameter.Contains(FitParameterName.Delta))
            {
                DeltaDefaultValueIfNotAllowed = currentFitParameter.Delta;
            }

            // Each distortion factor starts at zero unless its name is among the allowed fit
            // parameters.
            var fieldError_SquareFactor = 0d;
            var fieldError_CubicFactor = 0d;
            if (allowedFitParameter.Contains(FitParameterName.FieldDistortionSquare))
            {
                fieldError_SquareFactor = currentFitParameter.FieldDistortion.SquareFactor;
            }
            if (allowedFitParameter.Contains(FitParameterName.FieldDistortionCubic))
            {
                fieldError_CubicFactor = currentFitParameter.FieldDistortion.CubicFactor;
            }

            var fieldError = new FieldDistortionError(fieldError_SquareFactor, fieldError_CubicFactor);

            // Focal-length entries exist only for the lines chosen by
            // GetEmissionLinesToFitFocalLength. All of them hold the default focal length, which
            // is the centre of the ±10 limits.
            var DefaultFocalLenghts = UHTSFitParameter.GetEmissionLinesToFitFocalLength(calibrationLines).Select((lineInfo) => new WavelengthDependentValue(lineInfo.Wavelength, ctDefaults.FocalLength)).ToList();
            // Zero pixel shift for every calibration line, which is the centre of the -1 to +1
            // limits.
            var ZeroPixelShift = calibrationLines.Select((lineInfo) => new WavelengthDependentValue(lineInfo.Wavelength, 0)).ToList();

            // First-guess focal length for each selected line comes from the current lookup table,
            // or from the default when the wavelength is missing.
            var currentFocalLengthLUTParams = DefaultFocalLenghts.Select(wlDepVal => WLDepValueFromDictOrDefault(wlDepVal.Wavelength, currentFitParameter.FocalLengthLUTParameters, ctDefaults.FocalLength)).ToList();
            // Zip pairs the entries by position, which works because both sequences come from the
            // same calibrationLines. Lines flagged FixPixelShiftToZero get 0 whatever value is
            // stored for them.
            var currentPixelShifteLUTParams = calibrationLines.Select((lineInfo) => WLDepValueFromDictOrDefault(lineInfo.Wavelength, currentFitParameter.PixelShiftLUTParameters, 0)).Zip(calibrationLines, (wlDepVal, lineInfo) => new WavelengthDependentValue(wlDepVal.Wavelength, lineInfo.FixPixelShiftToZero ? 0 : wlDepVal.Value)).ToList();

            // The grating offset starts at no less than 10 steps. The number of sine pairs is
            // given by the chosen correction order.
            var firstGuess = new UHTSFitParameter(currentFitParameter.Gamma,
                                                  currentFitParameter.CenterPixel,
                                                  DeltaDefaultValueIfNotAllowed,
                                                  fieldError,
                                                  Math.Max(currentFitParameter.GratingOffsetSteps, 10),
                                                  Enumerable.Range(1, UHTSRotationCorrectionOrderHelper.GetNumberOfParameterPairs(sinusCorrectionOrder)).Select(order => GetSineParameterDefaults(order)).ToList(),
                                                  currentFocalLengthLUTParams,
                                                  currentPixelShifteLUTParams);

            var lowerLimit = GetUHTSFitLowerLimits(currentFitParameter, ctDefaults, sinusCorrectionOrder, DefaultFocalLenghts, ZeroPixelShift, allowedFocalLengthDeviation_mm);
            var upperLimit = GetUHTSFitUpperLimits(currentFitParameter, ctDefaults, sinusCorrectionOrder, DefaultFocalLenghts, ZeroPixelShift, allowedFocalLengthDeviation_mm);

            return new FitParameterConstraints(allowedFitParameter, firstGuess, lowerLimit, upperLimit);
        }

        /// <summary>
        /// Lower limits: gamma at the default minus 2°, center pixel at the current value minus 50,
        /// delta at -5°, distortion factors at -0.01 and -0.001, and grating offset at the current
        /// value minus 1000 steps. Sine amplitude starts at 1e-8 and phase at -50000. Focal lengths
        /// sit at the default minus 10, and pixel shifts at -1.
        /// </summary>
        private static UHTSFitParameter GetUHTSFitLowerLimits(UHTSFitParameter currentFitParameter, CzernyTurnerSpectrographOpticalProperties ctDefaults, UHTSRotationCorrectionOrder sinusCorrectionOrder, List<WavelengthDependentValue> DefaultFocalLenghts, List<WavelengthDependentValue> ZeroPixelShift, double allowedFocalLengthDeviation_mm)
        {
            return new UHTSFitParameter(ctDefaults.Gamma - Angle.FromDegrees(2),
                                                  currentFitParameter.CenterPixel - 50,
                                                  Angle.FromDegrees(-5),
                                                  new FieldDistortionError(-0.01, -0.001),
                                                  currentFitParameter.GratingOffsetSteps - 1000,
                                                  Enumerable.Repeat(new SineParameter(0.00000001, -50000), UHTSRotationCorrectionOrderHelper.GetNumberOfParameterPairs(sinusCorrectionOrder)).ToList(),
                                                  DefaultFocalLenghts.Select((wlDepVal) => new WavelengthDependentValue(wlDepVal.Wavelength, wlDepVal.Value - allowedFocalLengthDeviation_mm)).ToList(),
                                                  ZeroPixelShift.Select((wlDepVal) => new WavelengthDependentValue(wlDepVal.Wavelength, wlDepVal.Value - 1)).ToList());
        }

        /// <summary>
        /// Upper limits mirror the lower ones: gamma +2°, center pixel +50, delta +5°, distortion
        /// factors 0.01 and 0.001, and grating offset +1000 steps. Sine amplitude goes up to 0.001
        /// and phase to 50000. Focal lengths sit at the default plus 10, and pixel shifts at +1.
        /// </summary>
        private static UHTSFitParameter GetUHTSFitUpperLimits(UHTSFitParameter currentFitParameter, CzernyTurnerSpectrographOpticalProperties ctDefaults, UHTSRotationCorrectionOrder sinusCorrectionOrder, List<WavelengthDependentValue> DefaultFocalLenghts, List<WavelengthDependentValue> ZeroPixelShift, double allowedFocalLengthDeviation_mm)
        {
            return new UHTSFitParameter(ctDefaults.Gamma + Angle.FromDegrees(2),
                                                  currentFitParameter.CenterPixel + 50,
                                                  Angle.FromDegrees(5),
                                                  new FieldDistortionError(0.01, 0.001),
                                                  currentFitParameter.GratingOffsetSteps + 1000,
                                                  Enumerable.Repeat(new SineParameter(0.001, 50000), UHTSRotationCorrectionOrderHelper.GetNumberOfParameterPairs(sinusCorrectionOrder)).ToList(),
                                                  DefaultFocalLenghts.Select((wlDepVal) => new WavelengthDependentValue(wlDepVal.Wavelength, wlDepVal.Value + allowedFocalLengthDeviation_mm)).ToList(),
                                                  ZeroPixelShift.Select((wlDepVal) => new WavelengthDependentValue(wlDepVal.Wavelength, wlDepVal.Value + 1)).ToList());
        }

        /// <summary>
        /// The EEPROM variant uses one focal length instead of a lookup table, a grating offset in
        /// radians, and at most one sine error term.
        /// </summary>
        public static FitParameterConstraints UHTS_EEPROMParameter_Constraints(UHTSFitParameter_EEPROM currentFitParameter, CzernyTurnerSpectrographOpticalProperties ctDefaults, IEnumerable<EmissionLineInfoUHTS> calibrationLines, IEnumerable<FitParameterName> allowedFitParameter, UHTSRotationCorrectionOrder sinusCorrectionOrder)
        {
            const double allowedFocalLengthDeviation_mm = 10;//there is no actual physical reason for 10. it is just an arbitray value to be able to actually find a value for the emission lines
            Angle DeltaDefaultValueIfNotAllowed = Angle.Zero;
            if (allowedFitParameter.Contains(FitParameterName.Delta))
            {
                DeltaDefaultValueIfNotAllowed = currentFitParameter.Delta;
            }

            // Unless the correction order is FirstOrder, the sine error first guess and lower
            // limit stay at zero. The upper limit is 0.001 and π in either case.
            var currentSinusErrorFirstOrder = new SinusError_EEPROMImplementation(0, 0);
            var currentSinusErrorFirstOrderLowerLimit = new SinusError_EEPROMImplementation(0, 0);

            if (sinusCorrectionOrder == UHTSRotationCorrectionOrder.FirstOrder)
            {
                // Amplitude and phase start at no less than 1e-6, and the phase lower limit is -π.
                currentSinusErrorFirstOrder = new SinusError_EEPROMImplementation(Math.Max(currentFitParameter.SinusError.Amplitude_Rad, 0.000001), Math.Max(currentFitParameter.SinusError.Phase_Rad, 0.000001));
                currentSinusErrorFirstOrderLowerLimit = new SinusError_EEPROMImplementation(0.0000000001, -Math.PI);
            }

            var firstGuess = new UHTSFitParameter_EEPROM(currentFitParameter.FocalLength,
                                                         currentFitParameter.Gamma,
                                                         currentFitParameter.CenterPixel,
                                                         DeltaDefaultValueIfNotAllowed,
                                                         Math.Max(currentFitParameter.GratingOffsetRad, 0.000001),
                                                         currentSinusErrorFirstOrder);

            // Limits: focal length ±10 around the default, gamma ±2°, center pixel ±50, delta ±5°,
            // and grating offset ±π/4 around the current value.
            var lowerLimit = new UHTSFitParameter_EEPROM(ctDefaults.FocalLength - allowedFocalLengthDeviation_mm,
                                                         ctDefaults.Gamma - Angle.FromDegrees(2),
                                                         currentFitParameter.CenterPixel - 50,
                                                         Angle.FromDegrees(-5),
                                                         currentFitParameter.GratingOffsetRad - Math.PI / 4,
                                                         currentSinusErrorFirstOrderLowerLimit);

            var upperLimit = new UHTSFitParameter_EEPROM(ctDefaults.FocalLength + allowedFocalLengthDeviation_mm,
                                                         ctDefaults.Gamma + Angle.FromDegrees(2),
                                                         currentFitParameter.CenterPixel + 50,
                                                         Angle.FromDegrees(5),
                                                         currentFitParameter.GratingOffsetRad + Math.PI / 4,
                                                         new SinusError_EEPROMImplementation(0.001, Math.PI));
            
            return new FitParameterConstraints(allowedFitParameter, firstGuess, lowerLimit, upperLimit);
        }
    }
}
