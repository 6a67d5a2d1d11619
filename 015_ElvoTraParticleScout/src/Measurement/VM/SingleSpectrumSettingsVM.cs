/*
 * Lets the user edit single-spectrum acquisition settings held in a shared
 * SilentSingleSpectrumSettings. The constructor wraps each setting in a parameter object
 * initialised from the settings and hooks each one, so any change calls doSettingsChanged, which
 * copies all values back and raises OnSettingsChanged. A change of accumulation mode first
 * recomputes which of the low-signal limit, SNR limit and spectral mask are visible. The spectral
 * mask is a string that is edited either directly, with each new value checked first, or through a
 * range-mask editor opened by EditMaskCommand.
 */
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.ParticleScout.Measurement.VM
{
    using System;
    using ElvoTra.COM.Sequencer.SingleSpectrum;

    internal class SingleSpectrumSettingsDummyVM : SingleSpectrumSettingsVM
    {
        /// <summary>
        /// Builds on a default-constructed settings object; the base constructor calls
        /// updateVisibilities, which throws if that object's accumulation mode is none of the three
        /// handled values.
        /// </summary>
        public SingleSpectrumSettingsDummyVM() : base(new SilentSingleSpectrumSettings())
        {
            
        }
    }
    public class SingleSpectrumSettingsVM : VMBase
    {
        private readonly SilentSingleSpectrumSettings config;

        public SingleSpectrumSettingsVM(SilentSingleSpectrumSettings aConfig)
        {
            this.config = aConfig;

            this.SpectrumAccumulationModes = new EnumParameter<SpectrumAccumulationMode>("Measurement Mode", aConfig.SpectrumAccumulationMode);

            // Each numeric parameter takes its limits plus a starting value from aConfig; for
            // example, accumulations run from 1 to 200 and integration time from 0 to 10 seconds.
            this.NrOfAccumulations = new IntParameter("Accumulations", 1, 200, aConfig.NumberOfAccumulations);
            this.IntegrationTime = new DoubleParameter("Integration Time [s]", 0, 10, aConfig.IntegrationTime);
            this.IntegrationTime.StringFormat = "F4";
            this.SaturationLimit = new IntParameter("Saturation Limit", 0, 65535, aConfig.SaturationLimit);
            this.LowSignalLimit = new IntParameter("Low Signal Limit", 0, 65535, aConfig.LowSignalLimit);
            this.SNRLimit = new IntParameter("SNR Limit", 0, 65535, aConfig.SNRLimit);
            this.MinimalNumberOfSpectraWithoutStopping = new IntParameter("Min # of Spectra", 0, 200, aConfig.MinimalNumberOfSpectraWithoutStopping);

            // Mode changes go through a dedicated handler so the visibilities update before the
            // settings are copied and announced; the other parameters only need the copy and
            // notification.
            this.SpectrumAccumulationModes.OnParameterChanged += this.spectrumAccumulationModes_OnParameterChanged;

            this.NrOfAccumulations.OnParameterChanged += () => this.doSettingsChanged();
            this.IntegrationTime.OnParameterChanged += () => this.doSettingsChanged();
            this.SaturationLimit.OnParameterChanged += () => this.doSettingsChanged();
            this.LowSignalLimit.OnParameterChanged += () => this.doSettingsChanged();
            this.SNRLimit.OnParameterChanged += () => this.doSettingsChanged();
            this.MinimalNumberOfSpectraWithoutStopping.OnParameterChanged += () => this.doSettingsChanged();

          
            this.SpectralMask = new StringParameter("Spectral Mask", aConfig.SpectralMask);
            this.SpectralMask.OnParameterChanged += () => this.doSettingsChanged();
            this.SpectralMask.OnIsNewValueAllowed += this.isSpectralMaskChangeAllowed;
            this.EditMaskCommand = new ActionCommand(this.editMask);

            // During construction nothing has subscribed to OnSettingsChanged yet, so this call
            // only copies the full parameter state into the settings. updateVisibilities then sets
            // the three flags for the starting mode.
            this.doSettingsChanged();
            this.updateVisibilities();
        }

        public event Action OnSettingsChanged;

        /// <summary>
        /// Settings are updated before OnSettingsChanged fires, so handlers that read the shared
        /// settings object already see the new values.
        /// </summary>
        private void doSettingsChanged()
        {
            this.updateConfig();
            this.OnSettingsChanged?.Invoke();
        }

        /// <summary>
        /// Copies all eight values, not just the changed one, so the settings always match the full
        /// parameter state.
        /// </summary>
        private void updateConfig()
        {
            this.config.NumberOfAccumulations = this.NrOfAccumulations.Value;
            this.config.IntegrationTime = this.IntegrationTime.Value;
            this.config.SaturationLimit = this.SaturationLimit.Value;
            this.config.LowSignalLimit = this.LowSignalLimit.Value;
            this.config.SNRLimit = this.SNRLimit.Value;
            this.config.MinimalNumberOfSpectraWithoutStopping = this.MinimalNumberOfSpectraWithoutStopping.Value;
            this.config.SpectrumAccumulationMode = this.SpectrumAccumulationModes.Value;
            this.config.SpectralMask = this.SpectralMask.Value;
        }

        /// <summary>
        /// Defines whether the measurement should be stopped when the signal become too low.
        /// </summary>
        public EnumParameter<SpectrumAccumulationMode> SpectrumAccumulationModes { get; }

        private void spectrumAccumulationModes_OnParameterChanged()
        {
            this.updateVisibilities();
            this.doSettingsChanged();
        }

        /// <summary>
        /// AccumulateAllSpectra hides the mask and both limits, OptimizeAccumulationAndDoNotStop shows
        /// only the mask, and OptimizeAccumulationAndStop shows all three (the parameters that the
        /// sequencer sends in each mode).
        /// </summary>
        private void updateVisibilities()
        {
            var spectrumAccumulationMode = this.SpectrumAccumulationModes.Value;
            if (spectrumAccumulationMode == SpectrumAccumulationMode.AccumulateAllSpectra)
            {
                this.LowSignalLimitVisible = false;
                this.SNRLimitVisible = false;
                this.SpectralMaskVisible = false;
            }
            else if (spectrumAccumulationMode == SpectrumAccumulationMode.OptimizeAccumulationAndDoNotStop)
            {
                this.LowSignalLimitVisible = false;
                this.SNRLimitVisible = false;
                this.SpectralMaskVisible = true;
            }
            else if (spectrumAccumulationMode == SpectrumAccumulationMode.OptimizeAccumulationAndStop)
            {
                this.LowSignalLimitVisible = true;
                this.SNRLimitVisible = true;
                this.SpectralMaskVisible = true;
            }
            else
            {
                // Reached by any mode outside the three branches, both from the constructor and
                // from a mode change, so a new SpectrumAccumulationMode member needs its own
                // branch here.
                throw new Exception("Not Implemented");
            }
        }

        /// <summary>
        /// Number of Accumulations.
        /// </summary>
        public IntParameter NrOfAccumulations { get; }

        /// <summary>
        /// Integration Time [s].
        /// </summary>
        public DoubleParameter IntegrationTime { get; }

        /// <summary>
        /// Saturation signal limit.
        /// </summary>
        public IntParameter SaturationLimit { get; }

        /// <summary>
        /// Low signal limit.
        /// </summary>
        public IntParameter LowSignalLimit { get; }

        private bool lowSignalLimitVisible;

        /// <summary>
        /// The setter notifies only on a real change, so updateVisibilities can assign all three
        /// flags on every call without producing redundant notifications.
        /// </summary>
        public bool LowSignalLimitVisible
        {
            get => this.lowSignalLimitVisible;
            set
            {
                if (this.lowSignalLimitVisible != value)
                {
                    this.lowSignalLimitVisible = value;
                    this.PropChanged(nameof(this.LowSignalLimitVisible));
                }
            }
        }

        /// <summary>
        /// SNR Limit.
        /// </summary>
        public IntParameter SNRLimit { get; }

        private bool snrLimiVisible;

        public bool SNRLimitVisible
        {
            get => this.snrLimiVisible;
            set
            {
                if (this.snrLimiVisible != value)
                {
                    this.snrLimiVisible = value;
                    this.PropChanged(nameof(this.SNRLimitVisible));
                }
            }
        }

        /// <summary>
        /// Minimal number of spectra in accumulation mode
        /// </summary>
        public IntParameter MinimalNumberOfSpectraWithoutStopping { get; }

        /// <summary>
        /// Editable mask of regions that should be excluded from the radiation level evaluation (depends on the mask, basline will not be handled).
        /// </summary>
        public StringParameter SpectralMask { get; }

        public ActionCommand EditMaskCommand { get; }

        private void editMask()
        {
            // The current mask string is parsed into a range mask and handed to the editor
            // together with the default range. It is converted back to a string only when the
            // editor returns a non-null mask; a null result leaves SpectralMask unchanged.
            var mask = RangeMaskHelper.MaskStringToRangeMask(this.SpectralMask.Value);
            var newMask = EditSpectralMask.GetMaskFromUserOrNull("Raman SNR Optimizer Mask", mask, SilentSingleSpectrumSettings.DefaultMaskRange);
            if (newMask != null)
            {
                // The string is built from newMask, the value returned by the editor.
                this.SpectralMask.Value = RangeMaskHelper.RangeMaskToMaskString(newMask);
            }
        }

        /// <summary>
        /// Returns the helper's verdict unchanged; this method does no checking of its own.
        /// </summary>
        private bool isSpectralMaskChangeAllowed(string aNewValue)
        {
            return RangeMaskHelper.CheckMaskStringAndShowInfoDialogIfWrong(aNewValue);
        }

        private bool spectralMaskVisible;

        public bool SpectralMaskVisible
        {
            get => this.spectralMaskVisible;
            set
            {
                if (this.spectralMaskVisible != value)
                {
                    this.spectralMaskVisible = value;
                    this.PropChanged(nameof(this.SpectralMaskVisible));
                }
            }
        }
    }
}
