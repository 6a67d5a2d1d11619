/*
 * How the Z position is chosen: autofocus, a user-defined Z, or no Z stepper. Each member carries
 * its own ElvoTraSave identifier.
 */
using ElvoTra.Base.Persistence;

namespace ElvoTra.ParticleScout.Measurement
{
    [ElvoTraSaveAttribute("8DBA9610-7C72-457B-960B-11E7B2BFC2AB")]
    public enum ZMeasurementMode
    {
        [ElvoTraSaveAttribute("3C058BDB-46A3-49F0-8DEE-E6243F26B305")]
        Autofocus,

        [ElvoTraSaveAttribute("AE808E9A-D079-4E97-9BE8-44D951467FBF")]
        UserDefinedZPosition,

        [ElvoTraSaveAttribute("2D622A4E-E56F-494C-8B31-3091D8C9E7CA")]
        ZStepperNotUsed,
    }
}
