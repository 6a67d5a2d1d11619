/*
 * Models a UHTS spectrograph, mapping a requested center wavelength to a stepper position and
 * mapping pixels to wavelengths at a position. A rotation correction converts between step
 * positions and grating angles, and an off-axis correction converts between grating angle,
 * detector position and wavelength. Static factories build the model from defaults, from the last
 * calibration or from EEPROM values, and WithHarmonicDrive swaps in the harmonic-drive rotation
 * correction. When that correction is active, each query first maps the stored position through
 * CalculateStepPositionFromHDPosition before computing the angle. SetSpectrographPosition stores
 * the step position that the current-position queries read.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
    /// <summary>
    /// Implements UHTS model with calibration errors determined by UHTS fit procedure
    /// The Class UHTS_With_Errors_Model is the class that defines the complete spectrograph model,
    /// after a calibration is done and the parameters are known.
    /// </summary>
    public class UHTS_With_Errors_Model : ISpectrographPositioning
    {

        /// <summary>
        /// These are not readonly so the factories can replace them in object initializers or after
        /// construction; WithHarmonicDrive also replaces RotationCalibration.
        /// </summary>
        private IUHTSRotationCorrectionCalculator RotationCalibration;
        private IUHTSOffAxisCorrectionCalculator OffAxisCalibration;
        private UHTSFitParameter CurrentFitParameter;

        private readonly GratingGroovesPerMM Grating;
        private readonly Angle Gamma;
        private readonly UHTSRotationSteps RotationSteps;
        /// <summary>
        /// Starts at 0, is set by SetSpectrographPosition and is copied by CalibratedModel. For a
        /// harmonic-drive model it holds encoder counts, as produced by
        /// GetUHTSPosition_ForCenterWavelength.
        /// </summary>
        private int CurrentStepPosition;

        /// <summary>
        /// Creates the calibrated model from an uncalibrated model and a certain calibration result
        /// </summary>
        /// <param name="uncalibratedModel">Uncalibrated Model</param>
        /// <param name="calibrationResult">LastCalibrationResult</param>
        public static ISpectrographPositioning CalibratedModel(UHTS_With_Errors_Model uncalibratedModel, UHTSSpectrograph_CalibrationResult calibrationResult)
        {
#pragma warning disable 612
            // Grating, RotationSteps and CurrentStepPosition come from the uncalibrated model, and
            // everything else comes from calibrationResult. The initializer replaces the neutral
            // corrections and fit parameter that the constructor sets up.
            return new UHTS_With_Errors_Model(uncalibratedModel.Grating, calibrationResult.GratingStepOffset, calibrationResult.CTCalibration.FocalLength, calibrationResult.CTCalibration.Gamma, uncalibratedModel.RotationSteps)
                   {
                        RotationCalibration = new UHTS_GratingRotation_Correction(new UHTSRotationCorrectionParameters(calibrationResult.GratingStepOffset, calibrationResult.SineErrorCorrection), uncalibratedModel.RotationSteps),
                        OffAxisCalibration = new UHTS_OffAxis_Correction(calibrationResult.FieldDistortionCorrection, calibrationResult.FocalLengthLUT, calibrationResult.PixelShiftLUT),
                        CurrentFitParameter = new UHTSFitParameter(calibrationResult.CTCalibration.Gamma, calibrationResult.CTCalibration.CenterPixel, calibrationResult.CTCalibration.Delta, calibrationResult.FieldDistortionCorrection, calibrationResult.GratingStepOffset, calibrationResult.SineErrorCorrection, calibrationResult.FocalLengthLUT, calibrationResult.PixelShiftLUT),
                        CurrentStepPosition = uncalibratedModel.CurrentStepPosition
                   };
#pragma warning restore 612
        }
        /// <summary>
        /// Builds the default model first and adds the harmonic drive only when both the encoder
        /// info and the disc properties are present. If the last calibration passes
        /// isCalibrationCheckOk, a second model is built from its values and the harmonic drive is
        /// added again with the calibrated step offset. Otherwise the default model is returned.
        /// </summary>
        public static UHTS_With_Errors_Model FromCurrentCalibrationOrFromDefaults(Grating aGrating, SpectrographCalibration_Result aLastCalibrationOrNull, CalibrationRelevantParameters_UHTS defaultValues)
        {
#pragma warning disable 612
            double gratingOffsetSteps = GratingOffsetRadToSteps(defaultValues.GratingValues.Offset_AngleRad, defaultValues.RotationSteps);

            UHTS_With_Errors_Model uhtsModel = new UHTS_With_Errors_Model(aGrating.GroovesPerMM, 
                gratingOffsetSteps,                                    
                defaultValues.GratingValues.FocalLength,
                Angle.FromRad(defaultValues.GratingValues.GammaRad), 
                defaultValues.RotationSteps);

            if (defaultValues.GlobalDefaults.RotationEncoderInfo_OrNULL != null && defaultValues.HDDiscProperties_OrNULL != null)
            {
                uhtsModel = uhtsModel.WithHarmonicDrive(gratingOffsetSteps,
                    defaultValues.GlobalDefaults.RotationEncoderInfo_OrNULL, 
                    defaultValues.HDDiscProperties_OrNULL);
            }


            // The cast keeps null as null, so a missing calibration reaches the check and yields
            // the default model. A result of any other derived type throws InvalidCastException
            // here.
            UHTSSpectrograph_CalibrationResult lastUHTSCalibration = (UHTSSpectrograph_CalibrationResult) aLastCalibrationOrNull;
            if (!isCalibrationCheckOk(lastUHTSCalibration, defaultValues))
                return uhtsModel; //no Calibration available => default model

            //Use last calibration
            UHTSSpectrograph_CalibrationResult lastCalibration = lastUHTSCalibration;
            UHTS_With_Errors_Model calibratedUHTSModel = new UHTS_With_Errors_Model(aGrating.GroovesPerMM, lastCalibration.GratingStepOffset, lastCalibration.CTCalibration.FocalLength, lastCalibration.CTCalibration.Gamma, defaultValues.RotationSteps);
            UHTSRotationCorrectionParameters rotCorrParame = new UHTSRotationCorrectionParameters(lastCalibration.GratingStepOffset, lastCalibration.SineErrorCorrection);
            calibratedUHTSModel.RotationCalibration = new UHTS_GratingRotation_Correction(rotCorrParame, defaultValues.RotationSteps);
            calibratedUHTSModel.OffAxisCalibration = new UHTS_OffAxis_Correction(lastCalibration.FieldDistortionCorrection, lastCalibration.FocalLengthLUT, lastCalibration.PixelShiftLUT);
            calibratedUHTSModel.CurrentFitParameter = new UHTSFitParameter(lastCalibration.CTCalibration.Gamma,lastCalibration.CTCalibration.CenterPixel, lastCalibration.CTCalibration.Delta, lastCalibration.FieldDistortionCorrection, lastCalibration.GratingStepOffset, lastCalibration.SineErrorCorrection, lastCalibration.FocalLengthLUT, lastCalibration.PixelShiftLUT);
            if (defaultValues.GlobalDefaults.RotationEncoderInfo_OrNULL != null && defaultValues.HDDiscProperties_OrNULL != null)
            {
                calibratedUHTSModel = calibratedUHTSModel.WithHarmonicDrive(lastCalibration.GratingStepOffset,
                    defaultValues.GlobalDefaults.RotationEncoderInfo_OrNULL,
                    defaultValues.HDDiscProperties_OrNULL);
            }
#pragma warning restore 612
            return calibratedUHTSModel;
        }

        /// <summary>
        /// Rejects only a null calibration, or one whose EEPROM values are present and inconsistent
        /// with the default grating values. A calibration without EEPROM values passes.
        /// </summary>
        private static bool isCalibrationCheckOk(UHTSSpectrograph_CalibrationResult aCalibrationToCheck, CalibrationRelevantParameters_UHTS defaultValues)
        {
            if (aCalibrationToCheck == null)
                return false; //no Calibration available => default model

            string lMsg;
            if (aCalibrationToCheck.EEPROMValuesOrNull != null && aCalibrationToCheck.EEPROMValuesOrNull.isConsistentWithCalibrationValuesFromEEPROM(defaultValues.GratingValues, out lMsg) == false)
                return false;

            return true;
        }

        /// <summary>
        /// Conversion of Grating Angle Offset angle in rad to step offset
        /// </summary>
        private static double GratingOffsetRadToSteps(double gratingOffsetRad, UHTSRotationSteps rotationSteps)
        {
            // Steps per turret rotation divided by 2π gives steps per radian. For example, π/2 rad
            // with 100 steps per wormwheel rotation and 36 wormwheel rotations per turret rotation
            // gives π/2 × 3600 / 2π = 900 steps.
            return gratingOffsetRad * rotationSteps.StepsForOneWormWheelRotation * rotationSteps.WormWheelRotationsForOneTurretRotation / 2 / Math.PI;
        }

        /// <summary>
        /// Create an Model and Initialize the rotation-correction from the EEPROM-Values
        /// </summary>
        public static UHTS_With_Errors_Model FromEEPROMValues(GratingGroovesPerMM grating, double focalLength, Angle gamma, UHTSRotationSteps rotationSteps, UHTSRotationCorrectionParameters_EEPROMImplementation rotationCorrectionFromEEPROM)
        {
            // The step offset uses the EEPROM's own RotationSteps, while the model keeps the
            // rotationSteps argument. Only the rotation correction is replaced, so the off-axis
            // correction and the fit parameter stay neutral.
            return new UHTS_With_Errors_Model(grating, GratingOffsetRadToSteps(rotationCorrectionFromEEPROM.GratingOffset.Value, rotationCorrectionFromEEPROM.RotationSteps), focalLength, gamma, rotationSteps)
            {
                RotationCalibration = new UHTS_GratingRotation_Correction_EEPROMImplementation(rotationCorrectionFromEEPROM)
            };
        }

        /// <summary>
        /// Sets up a neutral model with no sine terms, zero field distortion, zero center pixel and
        /// delta, a one-entry focal length table holding defaultFocalLength at wavelength 0, and a
        /// one-entry pixel shift table holding 0.
        /// </summary>
        public UHTS_With_Errors_Model(GratingGroovesPerMM grating, double gratingStepOffset,  double defaultFocalLength, Angle gamma, UHTSRotationSteps rotationSteps)
        {
            RotationCalibration = new UHTS_GratingRotation_Correction(new UHTSRotationCorrectionParameters(gratingStepOffset, Enumerable.Empty<SineParameter>()), rotationSteps);
            OffAxisCalibration = new UHTS_OffAxis_Correction(new FieldDistortionError(0,0), defaultFocalLength);
            CurrentFitParameter = new UHTSFitParameter(gamma, 0, Angle.Zero, new FieldDistortionError(0,0), gratingStepOffset, Enumerable.Empty<SineParameter>(), new[] { new WavelengthDependentValue(new Wavelength(0), defaultFocalLength) }, new[] { new WavelengthDependentValue(new Wavelength(0), 0.0) });
            Grating = grating;
            Gamma = gamma;
            RotationSteps = rotationSteps;
            CurrentStepPosition = 0;
        }

        /// <summary>
        /// Replaces RotationCalibration on this instance and returns the same instance, so every
        /// other reference to the model also sees the harmonic-drive correction.
        /// </summary>
        public UHTS_With_Errors_Model WithHarmonicDrive(double currentGratingStepOffset, HarmonicDriveEncoderInfo encoderInfos, HarmonicDriveEncoderDiscProperties discProperties)
        {
            RotationCalibration = new UHTS_GratingRotation_Correction_HarmonicDrive(new HarmonicDriveCorrectionParameter(currentGratingStepOffset, discProperties.GratingAngleCorrectionFactor, new RotationSensorParameters(encoderInfos, discProperties)));
            return this;
        }

        SpectrographPosition ISpectrographPositioning.SetSpectrographPosition(Wavelength aCenterWavelength)
        {
            UHTSSpectrographPosition position = GetUHTSPosition_ForCenterWavelength(aCenterWavelength, Grating);
            // The integer step stored here is what later current-position queries convert back to
            // an angle.
            CurrentStepPosition = position.StepperPosition;
            return position;
        }

        private UHTSSpectrographPosition GetUHTSPosition_ForCenterWavelength(Wavelength aCenterWavelength, GratingGroovesPerMM grating)
        {
            // Finds the grating angle that places the wavelength at detector position 0.
            Angle darg = OffAxisCalibration.GetGratingAngleForWavelengthAtDetectorPosition(aCenterWavelength, 0.0, grating, Gamma, 1);

            double step = RotationCalibration.GetStepperMotorPosition_FromActualGratingRotation(darg);
            // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4.
            int trystep = (int)Math.Round(step, 0);

            UHTS_GratingRotation_Correction_HarmonicDrive hd = RotationCalibration as UHTS_GratingRotation_Correction_HarmonicDrive;
            if (hd != null)
            {
                // With a harmonic drive, the step is mapped into encoder counts, and that rounded
                // value replaces trystep.
                double tryStepDouble = hd.CalculateHarmonicDrivePosition(step);
                trystep = (int) Math.Round(tryStepDouble, 0);
            }
            // The returned center wavelength is recomputed from the integer position, so it can
            // differ slightly from the requested one.
            return GetPositionForIntegerStepPositionAndGrating(trystep, grating);
        }

        public UHTSSpectrographPosition GetPositionForIntegerStepPositionAndGrating(int aStepPosition, GratingGroovesPerMM grating)
        {            
            // For a harmonic drive, this first angle is replaced below after aStepPosition, taken
            // as encoder counts, is mapped back to steps.
            Angle gratingAngle = RotationCalibration.GetGratingRotation_FromStepperMotorPosition(aStepPosition);
            UHTS_GratingRotation_Correction_HarmonicDrive hd = RotationCalibration as UHTS_GratingRotation_Correction_HarmonicDrive;
            if (hd != null)
            {
                // The (int) cast truncates toward zero, so 12.9 becomes 12 and -12.9 becomes -12,
                // unlike the rounding used when the position was created.
                int StepPosition = (int)hd.CalculateStepPositionFromHDPosition(aStepPosition);
                gratingAngle = RotationCalibration.GetGratingRotation_FromStepperMotorPosition(StepPosition);
            }
            // The position keeps the unconverted aStepPosition, so for a harmonic drive it stores
            // encoder counts.
            return new UHTSSpectrographPosition(OffAxisCalibration.GetWavelengthAtDetectorPositionForGratingAngle(0, gratingAngle, grating, Gamma, 1), aStepPosition);
        }

        /// <summary>
        /// Returns the current calibration-determined Fit Parameter.
        /// </summary>
        /// <param name="aCCDCenterPixel">A CCD center pixel.</param>
        public UHTSFitParameter GetCurrentFitParameter(double aCCDCenterPixel)
        {
            // Copies the stored fit parameter with only the center pixel replaced. The LUT entries
            // are read as key/value pairs and rewrapped as WavelengthDependentValue.
            return new UHTSFitParameter(CurrentFitParameter.Gamma,
                aCCDCenterPixel,
                CurrentFitParameter.Delta,
                CurrentFitParameter.FieldDistortion,
                CurrentFitParameter.GratingOffsetSteps,
                CurrentFitParameter.SineCorrectionParameters,
                CurrentFitParameter.FocalLengthLUTParameters.Select(kvp => new WavelengthDependentValue(kvp.Key, kvp.Value)),
                CurrentFitParameter.PixelShiftLUTParameters.Select(kvp => new WavelengthDependentValue(kvp.Key, kvp.Value)));
        }

        Wavelength ISpectrographPositioning.GetCenterWavelength_ForWavelengthAtPixel(Wavelength aWavelength, double aPixel, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            // Converts the pixel to an optical position in micrometres, then divides by 1000 to
            // get millimetres.
            double gratingpos_mm =  PixelToDistanceConverter.PixelToOpticalPosition_um(aPixel)/1000;
            // Finds the grating angle that puts aWavelength at that pixel, then takes the
            // wavelength that falls at detector position 0 for that angle. The stored position is
            // not used.
            Angle Angle = OffAxisCalibration.GetGratingAngleForWavelengthAtDetectorPosition(aWavelength, gratingpos_mm, Grating, Gamma, 1);
            return OffAxisCalibration.GetWavelengthAtDetectorPositionForGratingAngle(0, Angle, Grating, Gamma, 1);

        }

        double ISpectrographPositioning.GetPixelOfWavelengthAtCurrentPosition(Wavelength aWavelength, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            // Uses the position stored by SetSpectrographPosition, or 0 if it was never called.
            Angle rotation = RotationCalibration.GetGratingRotation_FromStepperMotorPosition(CurrentStepPosition);
            UHTS_GratingRotation_Correction_HarmonicDrive hd = RotationCalibration as UHTS_GratingRotation_Correction_HarmonicDrive;
            if (hd != null)
            {
                int step2 = (int) hd.CalculateStepPositionFromHDPosition(CurrentStepPosition);
                rotation = RotationCalibration.GetGratingRotation_FromStepperMotorPosition(step2);
            }
                    
            double detectpos_mm = OffAxisCalibration.GetDetectorPosition_mm_ForWavelengthAndGratingAngle(aWavelength, rotation, Grating, Gamma, 1);
            // Converts millimetres back to micrometres for the pixel conversion.
            return PixelToDistanceConverter.OpticalPosition_umToPixel(detectpos_mm * 1000);
        }

        IEnumerable<Wavelength> ISpectrographPositioning.GetPixelWavelengthsAtCurrentPosition(IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            Angle currentRotation = RotationCalibration.GetGratingRotation_FromStepperMotorPosition(CurrentStepPosition);
            UHTS_GratingRotation_Correction_HarmonicDrive hd = RotationCalibration as UHTS_GratingRotation_Correction_HarmonicDrive;
            if (hd != null)
            {
                int step2 = (int) hd.CalculateStepPositionFromHDPosition(CurrentStepPosition);
                currentRotation = RotationCalibration.GetGratingRotation_FromStepperMotorPosition(step2);
            }

            // ToList evaluates every pixel now, using the rotation computed above.
            return PixelToDistanceConverter.Pixels.Select(px => PixelToDistanceConverter.PixelToOpticalPosition_um(px) / 1000).Select(optical_pos_mm => OffAxisCalibration.GetWavelengthAtDetectorPositionForGratingAngle(optical_pos_mm, currentRotation, Grating, Gamma, 1)).ToList();
        }

        double ISpectrographPositioning.GetPixelOfWavelengthForPosition(Wavelength aWavelength, SpectrographPosition aPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            // A position not created by this model is rebuilt from its center wavelength, which
            // gives the rounded step this model would choose for it.
            UHTSSpectrographPosition Position = aPosition as UHTSSpectrographPosition;
            if (Position == null)
            {
                Position = GetUHTSPosition_ForCenterWavelength(aPosition.CenterWavelength, Grating);
            }

            Angle rot = RotationCalibration.GetGratingRotation_FromStepperMotorPosition(Position.StepperPosition);
            UHTS_GratingRotation_Correction_HarmonicDrive hd = RotationCalibration as UHTS_GratingRotation_Correction_HarmonicDrive;
            if (hd != null)
            {
                int step2 = (int)hd.CalculateStepPositionFromHDPosition(Position.StepperPosition);
                rot = RotationCalibration.GetGratingRotation_FromStepperMotorPosition(step2);
            }
            double detectpos_mm = OffAxisCalibration.GetDetectorPosition_mm_ForWavelengthAndGratingAngle(aWavelength, rot, Grating, Gamma, 1);
            return PixelToDistanceConverter.OpticalPosition_umToPixel(detectpos_mm * 1000);

        }

        /// <summary>
        /// Uses the same angle computation as GetPixelOfWavelengthForPosition, then turns the
        /// pixel's optical position in millimetres into a wavelength at that angle.
        /// </summary>
        Wavelength ISpectrographPositioning.GetWavelengthOfPixelForPosition(double aPixel, SpectrographPosition aPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            UHTSSpectrographPosition Position = aPosition as UHTSSpectrographPosition;
            if (Position == null)
            {
                Position = GetUHTSPosition_ForCenterWavelength(aPosition.CenterWavelength, Grating);
            }

            Angle rot = RotationCalibration.GetGratingRotation_FromStepperMotorPosition(Position.StepperPosition);
            UHTS_GratingRotation_Correction_HarmonicDrive hd = RotationCalibration as UHTS_GratingRotation_Correction_HarmonicDrive;
            if (hd != null)
            {
                int step2 = (int)hd.CalculateStepPositionFromHDPosition(Position.StepperPosition);
                rot = RotationCalibration.GetGratingRotation_FromStepperMotorPosition(step2);
            }

            double optical_pos = PixelToDistanceConverter.PixelToOpticalPosition_um(aPixel);
            return OffAxisCalibration.GetWavelengthAtDetectorPositionForGratingAngle(optical_pos / 1000, rot, Grating, Gamma, 1);
        }

        /// <summary>
        /// Uses the same angle computation as GetPixelOfWavelengthForPosition and lists a
        /// wavelength for every pixel, like GetPixelWavelengthsAtCurrentPosition, but at the given
        /// position instead of the stored one.
        /// </summary>
        IEnumerable<Wavelength> ISpectrographPositioning.GetPixelWavelengthsForPosition(SpectrographPosition aPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            UHTSSpectrographPosition Position = aPosition as UHTSSpectrographPosition;
            if (Position == null)
            {
                Position = GetUHTSPosition_ForCenterWavelength(aPosition.CenterWavelength, Grating);
            }

            Angle TurretStepPosition_Rotation = RotationCalibration.GetGratingRotation_FromStepperMotorPosition(Position.StepperPosition);
            UHTS_GratingRotation_Correction_HarmonicDrive hd = RotationCalibration as UHTS_GratingRotation_Correction_HarmonicDrive;
            if (hd != null)
            {
                int step2 = (int) hd.CalculateStepPositionFromHDPosition(Position.StepperPosition);
                TurretStepPosition_Rotation = RotationCalibration.GetGratingRotation_FromStepperMotorPosition(step2);
            }

            return PixelToDistanceConverter.Pixels.Select(px => PixelToDistanceConverter.PixelToOpticalPosition_um(px) / 1000).Select(optical_pos_mm => OffAxisCalibration.GetWavelengthAtDetectorPositionForGratingAngle(optical_pos_mm, TurretStepPosition_Rotation, Grating, Gamma, 1)).ToList();
        }
    }
}
