/*
 * Holds the component interfaces that ParticleScout uses, from either a live ElvoTraControl or
 * dummies. Microscope state, active sequencer and laser are always supplied. The components marked
 * OrNull are null when the setup lacks them. The availability properties are derived from those
 * nulls, so callers check features through them instead of testing fields one by one.
 */
using ElvoTra.COM;
using ElvoTra.COM.MCA.Laser;
using ElvoTra.COM.MCA.MicroscopeState;
using ElvoTra.COM.Positioner;
using ElvoTra.COM.ScanTable;
using ElvoTra.COM.Sequencer;
using ElvoTra.COM.Sequencer.Autofocus;
using ElvoTra.COM.Sequencer.SingleSpectrum;

namespace ElvoTra.ParticleScout.ElvoTraControl
{
    /// <summary>
    /// Because some components are not available in every ElvoTraControl setup,
    /// we **always** need optional components
    /// </summary>
    public class ElvoTraControlModels
    {
        public readonly IMicroscopeStateControl SetMicroscopeState;
        /// <summary>
        /// The constructor parameter may be null, and the dummy setup does pass null here, so check
        /// before use even though the field name has no OrNull suffix.
        /// </summary>
        public readonly IEnableDisableSequencer EnableDisableSequencer;
        public readonly IActiveSequencer ActiveSequencer;
        public readonly ILaserControl LaserControl;

        public readonly ISamplePositioner SamplePositionerOrNull;
        public readonly IZStepper ZStepperOrNull;
        public readonly IScanTable ScanTableOrNull;
        public readonly ISpectralAutofocus AutofocusOrNull;
        public readonly ISingleSpectrumSequencer SingleSpectrumSequencerOrNull;
        public readonly IManualTrueSurface ManualTrueSurfaceOrNull;

        public ElvoTraControlModels(
            IMicroscopeStateControl aSetMicroscopeState, 
            IEnableDisableSequencer aEnableDisableSequencerOrNull, 
            IActiveSequencer aActiveSequencer,
            ILaserControl aLaserControl,
            ISamplePositioner aSamplePositionerOrNull,
            IZStepper aZStepperOrNull,
            IScanTable aScanTableOrNull,
            ISpectralAutofocus aAutofocusOrNull,
            ISingleSpectrumSequencer aSingleSpectrumSequencerOrNull,
            IManualTrueSurface aManualTrueSurfaceOrNull)
        {
            SetMicroscopeState = aSetMicroscopeState;
            EnableDisableSequencer = aEnableDisableSequencerOrNull;
            ActiveSequencer = aActiveSequencer;
            LaserControl = aLaserControl;

            SamplePositionerOrNull = aSamplePositionerOrNull;
            ZStepperOrNull = aZStepperOrNull;
            ScanTableOrNull = aScanTableOrNull;
            AutofocusOrNull = aAutofocusOrNull;
            SingleSpectrumSequencerOrNull = aSingleSpectrumSequencerOrNull;
            ManualTrueSurfaceOrNull = aManualTrueSurfaceOrNull;
        }

        /// <summary>
        /// Cross-table availability depends only on the sample positioner.
        /// </summary>
        public bool IsCrossTableAvailable => SamplePositionerOrNull != null;
        public bool IsZStepperAvailable => ZStepperOrNull != null;
        /// <summary>
        /// Spectroscopy needs both parts. A setup with autofocus but no single-spectrum sequencer
        /// reports false.
        /// </summary>
        public bool IsSpectroscopyAvailable => AutofocusOrNull != null && SingleSpectrumSequencerOrNull != null;
        
        /// <summary>
        /// Used for logging. It gives, for example, "IsCrossTableAvailable: True,
        /// IsSpectroscopyAvailable: False, IsZStepperAvailable: True". Scan table and manual
        /// TrueSurface are not listed.
        /// </summary>
        public string GetAvailableComponentsString()
        {
            return "IsCrossTableAvailable: " + IsCrossTableAvailable + 
                   ", IsSpectroscopyAvailable: " + IsSpectroscopyAvailable +
                   ", IsZStepperAvailable: " + IsZStepperAvailable;
        }
    }
}
