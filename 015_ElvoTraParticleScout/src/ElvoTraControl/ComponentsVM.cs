/*
 * Builds the settings view-models for the optional components: autofocus, single spectrum and
 * sample-positioner correction. CreateVM looks at which components exist and, for each one
 * present, wraps its part of the persisted Configuration in a settings VM. It pushes those
 * settings to the device once right away. It then pushes them again every time the VM reports a
 * change. Components that are missing leave their ComponentsVM properties null, so views bound to
 * them must allow null.
 */
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.COM.MCA.Laser;
using ElvoTra.COM.MCA.MicroscopeState;
using ElvoTra.COM.Positioner;
using ElvoTra.COM.ScanTable;
using ElvoTra.COM.Sequencer;
using ElvoTra.COM.Sequencer.Autofocus;
using ElvoTra.COM.Sequencer.SingleSpectrum;
using ElvoTra.ParticleScout.Measurement;
using ElvoTra.ParticleScout.Measurement.VM;

namespace ElvoTra.ParticleScout.ElvoTraControl
{
    /// <summary>
    /// Holds the view-models that CreateVM fills in. Each property stays null when its component is
    /// missing.
    /// </summary>
    public class ComponentsVM : VMBase
    {
        public TriggerSingleAutofocusVM TriggerSingleAutofocusVM { get; set; }
        
        public AutofocusSettingsVM AutofocusSettingsVM { get; set; }
        public SingleSpectrumSettingsVM SingleSpectrumSettingsVM { get; set; }
        public SamplePositionerSettingsVM SamplePositionerSettingsVM { get; set; }
    }

    internal class ComponentsVMCreator
    {
        /// <summary>
        /// The three component checks are independent, so any mix of present and absent components
        /// gives a partly filled ComponentsVM. The sample positioner comes in as its own argument,
        /// not from comClients, because it must be the offset-and-hysteresis-correcting wrapper
        /// type.
        /// </summary>
        public static ComponentsVM CreateVM(ElvoTraControlModels comClients,
            SamplePositionerWithOffsetAndHysteresisCorrection aSamplePositionerOrNull,
            Configuration aConfig)
        {
            ComponentsVM vm = new ComponentsVM();

            // The autofocus script also needs the microscope state and active sequencer. Those are
            // non-optional in ElvoTraControlModels, so only the autofocus itself is checked.
            if (comClients.AutofocusOrNull != null)
                createAutoFocus(comClients.AutofocusOrNull, comClients.SetMicroscopeState, comClients.ActiveSequencer, aConfig.AutofocusConfiguration, vm);

            if (comClients.SingleSpectrumSequencerOrNull != null)
                vm.SingleSpectrumSettingsVM = createSingleSpectrum(comClients.SingleSpectrumSequencerOrNull, aConfig.SingleSpectrumConfiguration);

            if (aSamplePositionerOrNull != null)
                vm.SamplePositionerSettingsVM = createOffsetAndHysteresisCorrection(aSamplePositionerOrNull, aConfig.SamplePositionerConfiguration);

            return vm;
        }

        private static void createAutoFocus(ISpectralAutofocus aAutofocus, IMicroscopeStateControl aSetMicroscopeState, IActiveSequencer aActiveSequencer, AutofocusConfiguration aAutoFocusConfig, ComponentsVM aVM)
        {
            // The script ties together the autofocus, the microscope state and the active
            // sequencer. Only the trigger VM receives it, so the settings VM never starts a focus
            // run itself.
            SpectralAutoFocusScript script = new SpectralAutoFocusScript(aAutofocus, aSetMicroscopeState, aActiveSequencer);

            AutofocusSettingsVM autofocusVM = new AutofocusSettingsVM(aAutoFocusConfig);
            // Pushes the loaded configuration once at creation, so the device matches the saved
            // settings before anyone edits them.
            aAutofocus.SetConfig(aAutoFocusConfig);

            autofocusVM.OnSettingsChanged += () =>
            {
                // Sends the same configuration object that was passed to the VM's constructor.
                // Edits reach the device only if the VM makes them on that object.
                aAutofocus.SetConfig(aAutoFocusConfig);
            };

            aVM.AutofocusSettingsVM = autofocusVM;
            aVM.TriggerSingleAutofocusVM = new TriggerSingleAutofocusVM(script);
        }
        
        private static SingleSpectrumSettingsVM createSingleSpectrum(ISingleSpectrumSequencer aSingleSpectrumSequencer, SilentSingleSpectrumSettings aSingleSpectrumSettings)
        {
            SingleSpectrumSettingsVM singleSpectrumSettingsVM = new SingleSpectrumSettingsVM(aSingleSpectrumSettings);
            // Same pattern as autofocus: apply once now, then re-apply the shared settings object
            // on every change event.
            aSingleSpectrumSequencer.SetParameters(aSingleSpectrumSettings);

            singleSpectrumSettingsVM.OnSettingsChanged += () =>
            {
                aSingleSpectrumSequencer.SetParameters(aSingleSpectrumSettings);
            };

            return singleSpectrumSettingsVM;
        }
        
        private static SamplePositionerSettingsVM createOffsetAndHysteresisCorrection(SamplePositionerWithOffsetAndHysteresisCorrection aSamplePositioner, OffsetAndHysteresisSettings aSamplePositionerConfig)
        {
            SamplePositionerSettingsVM settingsVM = new SamplePositionerSettingsVM(aSamplePositionerConfig);
            // Gives the loaded offset and hysteresis values to the positioner before any move that
            // uses them.
            aSamplePositioner.SetOffsetAndHysteresisCorrectionParameter(aSamplePositionerConfig);

            settingsVM.OnSettingsChanged += () =>
            {
                aSamplePositioner.SetOffsetAndHysteresisCorrectionParameter(aSamplePositionerConfig);
            };

            return settingsVM;
        }
    }

    [ElvoTraSave("56670CA6-45CF-4B59-BD88-B61F693ACAB3")]
    public class Configuration
    {
        [ElvoTraSave("7ACE2F86-A89D-4756-9764-36D48838732F")]
        public OffsetAndHysteresisSettings SamplePositionerConfiguration = new OffsetAndHysteresisSettings();

        [ElvoTraSave("B2EB92A0-DD3B-43AF-BB70-1BF521F0B321")]
        public AutofocusConfiguration AutofocusConfiguration = new AutofocusConfiguration();

        [ElvoTraSave("42DE857D-2515-4BE6-AF5E-9B28194DB27E")]
        public SilentSingleSpectrumSettings SingleSpectrumConfiguration = new SilentSingleSpectrumSettings();
    }
}
