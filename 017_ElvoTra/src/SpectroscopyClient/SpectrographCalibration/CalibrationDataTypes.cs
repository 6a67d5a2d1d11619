/*
 * Declares persisted calibration configuration types. Two spectrum special-info variants derive
 * from CalibrationSpectrumSpecialInfoBaseConfig: one adds a CenterWavelength and the other adds no
 * fields. HarmonicDriveUHTSInfoConfig holds encoder and turret step values.
 */
using ElvoTra.Base.Persistence;
using ElvoTra.Base;
using ElvoTra.CCDService.Contracts;
using Newtonsoft.Json;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    /// <summary>
    /// The GUID in each ElvoTraSave attribute identifies the type or field in saved data, so
    /// changing one breaks reading of existing saved settings.
    /// </summary>
    [ElvoTraSave("7B545472-3F2C-4B95-B580-75ADB65AB16D")]
    public class CalibrationSpectrumSpecialInfoActonConfig : CalibrationSpectrumSpecialInfoBaseConfig
    {
        [ElvoTraSave("4B6F34CC-A615-43F3-BCB0-9ED27C61A4CE")]
        public double CenterWavelength;
    }

    /// <summary>
    /// This type adds no fields, so only its own attribute GUID tells it apart in saved data.
    /// </summary>
    [ElvoTraSave("2B0C0774-3FBE-46CB-B225-8CE956CB3FAA")]
    public class CalibrationSpectrumSpecialInfoFixedConfig : CalibrationSpectrumSpecialInfoBaseConfig { }

    [ElvoTraSave("8F949780-6CD3-4836-8C23-0B786912785B")]
    public class HarmonicDriveUHTSInfoConfig
    {
        /// <summary>
        /// The name suffixes carry the units: _nm here and _um on the radius below. Readers must
        /// convert explicitly, because both fields are stored as plain numbers.
        /// </summary>
        [ElvoTraSave("741DFEF8-F729-4A05-8649-3323835C578D")]
        public uint EncoderResolution_nm;

        [ElvoTraSave("BCC9C62D-DC32-47F3-A7DA-390A41D5699E")]
        public double EncoderDiscRadius_um;

        [ElvoTraSave("4D609E05-40B9-4106-BD7C-FE383449F214")]
        public uint StepsForFullTurretTurn;

        [ElvoTraSave("87ABB6CC-7901-43EE-8642-20C2B8558A2F")]
        public uint ZeroDegreeEncoderValue;
    }
}
