/*
 * Maps spectrograph-specific calibration parameters to the special-info part of calibration data
 * by runtime type: UHTS parameters yield stepper data plus optional harmonic-drive data,
 * fixed-grating parameters an empty fixed config, and any other type a plain base config.
 */
using ElvoTra.SpectroscopyClient.SpectrographCalibration;

namespace ElvoTra.SpectrographService.Contracts.Calibration
{
    public static class SpecialCalibrationDataConverter
    {

        /// <summary>
        /// Unlike the spectrum converter, an unrecognised parameter type, including null, does not
        /// throw but falls back to an empty base config.
        /// </summary>
        public static CalibrationDataSpecialInfoBaseConfig SpecialDataConfig_From_CalibrationRelevantParameters(ElvoTra.SpectrographService.Contracts.CalibrationRelevantParametersBase relevantParameters)
        {
            switch (relevantParameters)
            {
                case ElvoTra.SpectrographService.Contracts.CalibrationRelevantParameters_UHTS uhtsParameters:
                    return SpecialDataConfig_From_UHTSCalibrationRelevantParameters(uhtsParameters);
                case ElvoTra.SpectrographService.Contracts.CalibrationRelevantParameters_FixedGrating fixedGratingParameters:
                    return SpecialDataConfig_From_FixedGratingCalibrationRelevantParameters(fixedGratingParameters);
                default:
                    return new CalibrationDataSpecialInfoBaseConfig();
            }
        }

        private static CalibrationDataSpecialInfoUHTSConfig SpecialDataConfig_From_UHTSCalibrationRelevantParameters(
          ElvoTra.SpectrographService.Contracts.CalibrationRelevantParameters_UHTS uhtsParameters)
        {
            var config = new CalibrationDataSpecialInfoUHTSConfig();
            // Copied from the worm-wheel rotation steps; this field is set for every UHTS config
            // regardless of harmonic-drive data.
            config.StepsPerFullStepperMotorTurn = uhtsParameters.RotationSteps.StepsForOneWormWheelRotation;

            // Harmonic-drive info needs both the disc properties and the global encoder info; if
            // either is null, HarmonicDriveInfos is left as constructed and the stepper steps are
            // still returned.
            if (uhtsParameters.HDDiscProperties_OrNULL != null && uhtsParameters.GlobalDefaults.RotationEncoderInfo_OrNULL != null)
            {
                var harmonicDriveInfo = new HarmonicDriveUHTSInfoConfig();
                harmonicDriveInfo.EncoderResolution_nm = uhtsParameters.GlobalDefaults.RotationEncoderInfo_OrNULL.EncoderResolution_nm;
                harmonicDriveInfo.StepsForFullTurretTurn = uhtsParameters.HDDiscProperties_OrNULL.StepsForFullRotation;
                harmonicDriveInfo.EncoderDiscRadius_um = uhtsParameters.HDDiscProperties_OrNULL.Radius_um;
                harmonicDriveInfo.ZeroDegreeEncoderValue = uhtsParameters.HDDiscProperties_OrNULL.EncoderValue_GratingZero;
                config.HarmonicDriveInfos = harmonicDriveInfo;
            }
            return config;
        }

        private static CalibrationDataSpecialInfoFixedConfig SpecialDataConfig_From_FixedGratingCalibrationRelevantParameters(
          ElvoTra.SpectrographService.Contracts.CalibrationRelevantParameters_FixedGrating fixedGratingParameters)
        {
            // The parameters are not read, so every fixed-grating input yields a freshly
            // constructed config.
            return new CalibrationDataSpecialInfoFixedConfig();
        }
    }
}
