/*
 * Turns a spectrograph calibration result into an ordered list of label/value string pairs for a
 * report. CreateCalibrationParameters checks the result against three result types and appends the
 * entries of every branch that matches. The UHTS and Acton branches both begin with the shared
 * Czerny-Turner entries from createCTCalib, and the support-license flag adds the more detailed
 * entries. Numbers are formatted as fixed (F3) or exponential (E5) text, and lookup tables are
 * packed into one multi-line value joined by newlines. An entry can carry warning text in
 * AdditionalInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    /// <summary>
    /// Immutable label/value pair for one report row. AdditionalInfo stays null unless a caller
    /// passes extra text, such as the pixel shift warning.
    /// </summary>
    class KeyAndValueVM : VMBase
    {
        public KeyAndValueVM(string aKey, string aValue, string additionalInfo = null)
        {
            this.Key = aKey;
            this.Value = aValue;
            this.AdditionalInfo = additionalInfo;
        }
        public string Key { get; }
        public string Value { get; }
        public string AdditionalInfo { get; }
    }

    class CalibrationParameterVMCreator
    {
        /// <summary>
        /// The three type checks are independent rather than else-if, so entries are appended in
        /// the order UHTS, Acton, Fixed for each check that matches. A result of any other type, or
        /// null, yields an empty list. The pixel size is forwarded only to the UHTS branch.
        /// </summary>
        public static List<KeyAndValueVM> CreateCalibrationParameters(CalibrationResultConfigBase aResult, double aPixelSizeMicrons, bool aSupportLicenseAvailable)
        {
            List<KeyAndValueVM> retval = new List<KeyAndValueVM>();
           
            if(aResult is UHTSSpectrographCalibrationResultConfig aUHTS)
            {
                
                var uhtsInfo = createUHTSEntries(aUHTS, aPixelSizeMicrons, aSupportLicenseAvailable);
                retval.AddRange(uhtsInfo);
            }

            if(aResult is ActonSpectrographCalibrationResultConfig aActon)
            {
                var ctInfo = createActonEntries(aActon, aSupportLicenseAvailable);
                retval.AddRange(ctInfo);
            }

            if(aResult is FixedGratingCalibrationResultConfig aFixed)
            {
                var fixedInfo = createFixedEntries(aFixed);
                retval.AddRange(fixedInfo);
            }

            return retval;
        }

        private static List<KeyAndValueVM> createUHTSEntries(UHTSSpectrographCalibrationResultConfig aUHTS, double aPixelSizeMicrons, bool aSupportLicenseAvailable)
        {
            var retval = new List<KeyAndValueVM>();
            // The Czerny-Turner rows are added first so they lead the list, followed by the
            // license-gated UHTS rows.
            var ctInfo = createCTCalib(aUHTS.CzernyTurnerResult, aSupportLicenseAvailable);
            retval.AddRange(ctInfo);

            if(aSupportLicenseAvailable)
            {
                // A cubic factor of exactly zero is treated as "correction not used". It also
                // keeps getOpticalCenterString from dividing by zero, because that method divides
                // by this factor.
                if (aUHTS.FieldDistortionCorrectionCubicFactor != 0)  //Field Distortion Correction was used in the calibration
                {
                    string opticalCenter = getOpticalCenterString(aUHTS);
                    retval.Add(new KeyAndValueVM("Field Dist. Corr. Cubic Factor", aUHTS.FieldDistortionCorrectionCubicFactor.ToStringInvariant("E5"), null));
                    retval.Add(new KeyAndValueVM("Field Dist. Corr. Sqr Factor", aUHTS.FieldDistortionCorrectionSquareFactor.ToStringInvariant("E5"), null));
                    retval.Add(new KeyAndValueVM("Optical Center [mm]", opticalCenter, null));
                }

                var gratingOffset = getGratingOffset(aUHTS);
                retval.Add(gratingOffset);
                // Both sine rows list one line per parameter in the same order, so line n of the
                // amplitudes and line n of the phases belong to the same parameter.
                retval.Add(new KeyAndValueVM("Sine Corr Amps [rad]", string.Join("\n", aUHTS.SineParameters.Select(x => x.AmplitudeRad.ToStringInvariant("E5")))));
                retval.Add(new KeyAndValueVM("Sine Corr Phases [steps]", string.Join("\n", aUHTS.SineParameters.Select(x => x.PhaseSteps.ToStringInvariant("F3")))));

              
                // The warning is worked out separately and attached as the AdditionalInfo of the
                // pixel shift row; it is null when there is nothing to warn about.
                var pixelShiftString = checkPixelShiftLUTForTooLargeValues(aUHTS.PixelShiftLUT);
                // Each line reads "shift - wavelength", with the stored value multiplied by 1000
                // to match the µm label. For example, a value of 0.0125 at 532 nm becomes "12.500
                // - 532.000".
                retval.Add(new KeyAndValueVM("Pixel Shift LUT [µm]", string.Join("\n", aUHTS.PixelShiftLUT
                                                                                            .Select(x => (x.Value*1000).ToStringInvariant("F3") + " - " + x.WavelengthNM.ToStringInvariant("F3"))
                                                                                            .ToList()),
                                                                                            pixelShiftString)
                                                                                            );
                retval.Add(new KeyAndValueVM("Focal Length LUT [mm]", string.Join("\n", aUHTS.FocalLengthLUT
                                                                                            .Select(x => x.Value.ToStringInvariant("F3") + " - " + x.WavelengthNM.ToStringInvariant("F3"))
                                                                                            .ToList())));
            }

            return retval;
        }

        /// <summary>
        /// Compares neighbouring entries in list order; the list is not sorted here. Fewer than two
        /// entries leave no pair to compare, so the result is null. With values 0.010 and 0.250,
        /// the difference is 0.24, which scales to 240; that is above 200, so the warning text is
        /// returned.
        /// </summary>
        private static string checkPixelShiftLUTForTooLargeValues(List<WavelengthDependentValueConfig> pixelShifts)
        {
            if (pixelShifts.Count < 2)
                return null;

            if (Enumerable.Range(1, pixelShifts.Count - 1)
                .Select(idx => pixelShifts[idx].Value - pixelShifts[idx - 1].Value)
                .Select(Math.Abs)
                .Select(x => x*1000)
                .ToList()
                .Any(x => x > 200))
            {
                return string.Join("\n", "WARNING", "Pixel Shift LUT", "look unreasonable.", "Redefining Offset Angle", "or Zero Position", "might be necessary");
            }
            return null;
        }

        private static string getOpticalCenterString(UHTSSpectrographCalibrationResultConfig aUHTS)
        {
            // Gives the x where 6·cubic·x + 2·square is zero. For example, square 0.003 and cubic
            // -0.001 give 0.003 / 0.003 = 1.000, which is in range. The caller only gets here when
            // cubic is non-zero.
            double optCenter = aUHTS.FieldDistortionCorrectionSquareFactor / (-3 * aUHTS.FieldDistortionCorrectionCubicFactor);

            string outOfLimitInfo = "";
            // The limits ±1.5 themselves count as in range; only values strictly outside them get
            // the suffix.
            if (optCenter < -1.5 || optCenter > 1.5)
            {
                outOfLimitInfo = " (WARNING: OUT OF RANGE)";
            }

            return optCenter.ToStringInvariant("F3") + outOfLimitInfo;
        }

        private static KeyAndValueVM getGratingOffset(UHTSSpectrographCalibrationResultConfig aUHTS)
        {
            return new KeyAndValueVM("Grating Step Offset", aUHTS.GratingStepOffset.ToStringInvariant("F3"));
        }

        private static List<KeyAndValueVM> createCTCalib(CzernyTurnerCalibrationResultConfig aCalib, bool aSupportLicenseAvailable)
        {
            var retVal = new List<KeyAndValueVM>();
            retVal.Add(new KeyAndValueVM("Focal Length [mm]", aCalib.FocalLengthMM.ToStringInvariant("F3")));
            // Gamma is held in radians and shown in degrees.
            var gammaDeg = AngleConverter.RadToDegree(aCalib.GammaRad);
            retVal.Add(new KeyAndValueVM("Gamma [°]", gammaDeg.ToStringInvariant("F3")));

            // Delta appears only with a support license, while focal length, gamma and center
            // pixel are always listed.
            if(aSupportLicenseAvailable)
            {
                var deltaDeg = AngleConverter.RadToDegree(aCalib.DeltaRad);
                retVal.Add(new KeyAndValueVM("Delta [°]", deltaDeg.ToStringInvariant("F3")));
            }
            retVal.Add(new KeyAndValueVM("Center Pixel", aCalib.CenterPixel.ToStringInvariant("F3")));
            return retVal;
        }

        private static List<KeyAndValueVM> createActonEntries(ActonSpectrographCalibrationResultConfig aCalib, bool aSupportLicenseAvailable)
        {
            var retVal = new List<KeyAndValueVM>();

            var ctInfo = createCTCalib(aCalib.CzernyTurnerResult, aSupportLicenseAvailable);
            retVal.AddRange(ctInfo);
            return retVal;

        }

        /// <summary>
        /// Emits one "Polynom" row whose value has one line per coefficient, labelled by its index,
        /// for example "P0: 1.5" and then "P1: 0.002". An empty coefficient list gives an empty
        /// value.
        /// </summary>
        private static List<KeyAndValueVM> createFixedEntries(FixedGratingCalibrationResultConfig aCalib)
        {
            var info = new List<KeyAndValueVM>();
            string polynomString = "";

            for (int i = 0; i < aCalib.PolynomValues.Count; i++)
            {
                // Uses the default numeric format with the invariant culture rather than F3, so
                // coefficients are not rounded.
                string lineString = "P" + i.ToString() + ": " + aCalib.PolynomValues[i].ToString(CultureInfo.InvariantCulture);
                polynomString = StringHelper.Combine(polynomString, "\n", lineString);
            }
            info.Add(new KeyAndValueVM("Polynom", polynomString));
            return info;
        }
    }
}
