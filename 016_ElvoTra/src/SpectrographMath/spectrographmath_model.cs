/*
 * Calibration result types for spectrographs. One type holds values in the form kept on a grating
 * EEPROM. A second holds the full calibration of a step-driven grating with wavelength lookup
 * tables, and a third a fixed grating's polynomial parameters. The EEPROM result can be checked
 * field by field against raw EEPROM data. The full result can carry an EEPROM result and be
 * rebuilt with one attached. The full result also renders itself as tab-separated lines,
 * formatting numbers under invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts;
using MathNet.Numerics;
using System.CodeDom;
using System.Globalization;

namespace ElvoTra.SpectrographMath
{
    /// <summary>
    /// Calibration in EEPROM form: an angle offset in radians and a single sine error term, in
    /// place of a step offset and a list of sine terms.
    /// </summary>
    public class UHTSSpectrograph_EEPROM_CalibrationResult: SpectrographCalibration_Result
    {
        
        public readonly CzernyTurnerSpectrograph_CalibrationResult CTCalibration;
        public readonly double GratingOffsetRad;
        public readonly SinusError_EEPROMImplementation SinusCorrection;
        public UHTSSpectrograph_EEPROM_CalibrationResult(CzernyTurnerSpectrograph_CalibrationResult ctCalibration, double gratingOffset_Rad, SinusError_EEPROMImplementation SinusErrorCalibration)
        {
            this.CTCalibration = ctCalibration;
            this.GratingOffsetRad = gratingOffset_Rad;
            this.SinusCorrection = SinusErrorCalibration;
        }
        /// <summary>
        /// Fields are compared in a fixed order: focal length, gamma, delta, grating offset, sine
        /// amplitude, then phase. The method returns false at the first field outside tolerance and
        /// describes only that one; on success the description is empty. Focal length allows 0.1
        /// mm, and every other field allows the radian value of 0.1 degree, about 0.001745.
        /// </summary>
        public bool isConsistentWithCalibrationValuesFromEEPROM(UHTSGratingEEPROMData eepromData, out string inconsistencyDescription)
        {
            if (Math.Abs(this.CTCalibration.FocalLength - eepromData.FocalLength) > 0.1)
            {
                inconsistencyDescription = "Focal Length in file is " + this.CTCalibration.FocalLength.ToStringInvariant("f3") + "[mm], in EEPROM " + eepromData.FocalLength.ToStringInvariant("f3")+"[mm]";
                return false;
            }
            if (Math.Abs(this.CTCalibration.Gamma.Value - eepromData.GammaRad) > Angle.FromDegrees(0.1).Value)
            {
                inconsistencyDescription = "Gamma in file is " + this.CTCalibration.Gamma.ToString(Angle.DisplayStyle.Degree) + ", in EEPROM " + Angle.FromRad(eepromData.GammaRad).ToString(Angle.DisplayStyle.Degree);
                return false;
            }
            if (Math.Abs(this.CTCalibration.Delta.Value - eepromData.Delta) > Angle.FromDegrees(0.1).Value)
            {
                inconsistencyDescription = "Delta in file is " + this.CTCalibration.Delta.ToString(Angle.DisplayStyle.Degree) + ", in EEPROM " + Angle.FromRad(eepromData.Delta).ToString(Angle.DisplayStyle.Degree);
                return false;
            }

            if (Math.Abs(this.GratingOffsetRad - eepromData.Offset_AngleRad) > Angle.FromDegrees(0.1).Value)
            {
                inconsistencyDescription = "Grating Offset-Angle in file is " + this.GratingOffsetRad.ToStringInvariant("f6") + "[rad], in EEPROM " + eepromData.Offset_AngleRad.ToStringInvariant("f6")+"[rad]";
                return false;
            }

            // Amplitude and phase use the same angular tolerance; for example, 0.0020 rad in the
            // file against 0.0001 rad in the EEPROM differs by 0.0019, which is above 0.001745 and
            // fails.
            if (Math.Abs(this.SinusCorrection.Amplitude_Rad - eepromData.SineAmplitude_1stOrder) > Angle.FromDegrees(0.1).Value)
            {
                inconsistencyDescription = "Sine-Correction amplitude in file is " + this.SinusCorrection.Amplitude_Rad.ToStringInvariant("f6")+ "[rad], in EEPROM " + eepromData.SineAmplitude_1stOrder.ToStringInvariant("f6")+"[rad]";
                return false;
            }

            if (Math.Abs(this.SinusCorrection.Phase_Rad - eepromData.SinePhase_1stOrder) > Angle.FromDegrees(0.1).Value)
            {
                inconsistencyDescription = "Sine-Correction phase in file is " + this.SinusCorrection.Phase_Rad.ToStringInvariant("f6") + "[rad], in EEPROM " + eepromData.SinePhase_1stOrder.ToStringInvariant("f6")+"[rad]";
                return false;
            }

            inconsistencyDescription = string.Empty;
            return true;
        }
    }

    /// <summary>
    /// Full calibration for the step-driven grating: Czerny-Turner geometry, field distortion,
    /// grating step offset, sine error terms, and per-wavelength focal length and pixel shift
    /// tables. It can optionally be paired with the EEPROM form.
    /// </summary>
    public class UHTSSpectrograph_CalibrationResult: SpectrographCalibration_Result
    {
        public readonly CzernyTurnerSpectrograph_CalibrationResult CTCalibration;
        public readonly FieldDistortionError FieldDistortionCorrection;
        public readonly double GratingStepOffset;
        public readonly IEnumerable<SineParameter> SineErrorCorrection;
        public readonly List<WavelengthDependentValue> FocalLengthLUT;
        public readonly List<WavelengthDependentValue> PixelShiftLUT;
        public readonly UHTSSpectrograph_EEPROM_CalibrationResult EEPROMValuesOrNull;

        public UHTSSpectrograph_CalibrationResult(CzernyTurnerSpectrograph_CalibrationResult ctCalibration, FieldDistortionError fieldDistortionCalibration, double gratingStepOffset, IEnumerable<SineParameter> sineErrorCalibrationOrNull, IEnumerable<WavelengthDependentValue> focalLengthsCalibration, IEnumerable<WavelengthDependentValue> pixelShiftsCalibration, UHTSSpectrograph_EEPROM_CalibrationResult eepromValuesOrNull = null)
        {
            CTCalibration = ctCalibration;
            FieldDistortionCorrection = fieldDistortionCalibration;
            GratingStepOffset = gratingStepOffset;
            // A null sine list becomes an empty sequence. A non-null one is stored as given, not
            // copied, unlike the lookup tables below.
            if (sineErrorCalibrationOrNull == null)
                SineErrorCorrection = System.Linq.Enumerable.Empty<SineParameter>();
            else
                SineErrorCorrection = sineErrorCalibrationOrNull;
            // Both tables are copied into new lists; a null table throws here.
            FocalLengthLUT = focalLengthsCalibration.ToList();
            PixelShiftLUT = pixelShiftsCalibration.ToList();
            EEPROMValuesOrNull = eepromValuesOrNull;
        }

        /// <summary>
        /// Returns a new result rather than changing this one. The sine sequence is shared, and the
        /// constructor copies both tables again.
        /// </summary>
        public UHTSSpectrograph_CalibrationResult WithEEPROMCalibrationValues(UHTSSpectrograph_EEPROM_CalibrationResult eepromValues)
        {
            var result = new UHTSSpectrograph_CalibrationResult(CTCalibration, FieldDistortionCorrection, GratingStepOffset, SineErrorCorrection, FocalLengthLUT, PixelShiftLUT, eepromValues);
            return result;
        }

        public override string ToString()
        {
            // The thread culture is set to invariant so interpolated numbers use '.' as the
            // decimal separator. The finally block restores it even if formatting throws.
            CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                IEnumerable<string> result = new[]
               {
                                    $"f:\t{CTCalibration.FocalLength}[mm]",
                                    $"Gamma:\t{CTCalibration.Gamma.ToString(Angle.DisplayStyle.Degree)}",
                                    $"Center-Pixel:\t{CTCalibration.CenterPixel}",
                                    $"Grating Offset:\t{GratingStepOffset}",
                                    $"Delta:\t{CTCalibration.Delta.ToString(Angle.DisplayStyle.Degree)}",
                                    $"Sine Error Amplitudes:\t{string.Join(",", SineErrorCorrection.Select(sp => sp.Amplitude_Rad))} [rad]",
                                    $"Sine Error Phases:\t{string.Join(",", SineErrorCorrection.Select(sp => sp.Phase_Steps))} [steps]",
                                    $"fd ^2:\t{FieldDistortionCorrection.SquareFactor}",
                                    $"fd ^3:\t{FieldDistortionCorrection.CubicFactor}"
                               };

                // Each table follows its own header line, with one entry per line from the entry's
                // ToString.
                result = result.Concat(FocalLengthLUT.Select(wlDepVal => wlDepVal.ToString()).Prepend($"Lambda\tFocal Length "));
                result = result.Concat(PixelShiftLUT.Select(wlDepVal => wlDepVal.ToString()).Prepend($"Lambda\tPixel Shift "));


                string opticalCenterString = string.Empty;
                // The optical center is -square/cubic and is written only when both factors are
                // non-zero; for example, square 0.02 and cubic -0.004 give 5 [mm].
                if(this.FieldDistortionCorrection.SquareFactor!=0 && this.FieldDistortionCorrection.CubicFactor!=0)
                {
                    opticalCenterString = $"Optical Center: {-this.FieldDistortionCorrection.SquareFactor / this.FieldDistortionCorrection.CubicFactor}[mm]";
                    result = result.Append(opticalCenterString);
                }

                return string.Join(Environment.NewLine, result);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previousCulture;
            }
        }
    }

    /// <summary>
    /// Calibration for a fixed grating, kept only as a copied list of polynomial parameters.
    /// </summary>
    public class FixedGratingSpectrograph_CalibrationResult : SpectrographCalibration_Result
    {
        public readonly List<double> PolynomialParameters;
        public FixedGratingSpectrograph_CalibrationResult(IEnumerable<double> polynomialParameters)
        {
            PolynomialParameters = polynomialParameters.ToList();
        }
    }


}
