/*
 * Bundles four existing view models for autofocus triggering, autofocus settings, single spectrum
 * settings and sample positioner settings into one object. MeasurementModel places it on the
 * measurement view model. The references are set once in the constructor and never change.
 */
using ElvoTra.Base;
using ElvoTra.ParticleScout.Measurement.VM;

namespace ElvoTra.ParticleScout.Measurement
{
    public class SyvoLiaComponentsVM : VMBase
    {
        public SyvoLiaComponentsVM(TriggerSingleAutofocusVM aTriggerSingleAutofocusVM, AutofocusSettingsVM aAutofocusSettingsVM, SingleSpectrumSettingsVM aSingleSpectrumSettingsVM, SamplePositionerSettingsVM aSamplePositionerSettingsVM)
        {
            TriggerSingleAutofocusVM = aTriggerSingleAutofocusVM;
            AutofocusSettingsVM = aAutofocusSettingsVM;
            SingleSpectrumSettingsVM = aSingleSpectrumSettingsVM;
            SamplePositionerSettingsVM = aSamplePositionerSettingsVM;
        }

        public TriggerSingleAutofocusVM TriggerSingleAutofocusVM { get; }
        public AutofocusSettingsVM AutofocusSettingsVM { get; }
        public SingleSpectrumSettingsVM SingleSpectrumSettingsVM { get; }
        public SamplePositionerSettingsVM SamplePositionerSettingsVM { get; }
    }
}
