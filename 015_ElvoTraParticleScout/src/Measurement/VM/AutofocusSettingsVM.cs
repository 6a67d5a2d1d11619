/*
 * View model that edits an AutofocusConfiguration in place. The configuration stores a center and
 * a maximum range, which the UI shows as a min/max range, with conversion in both directions. Each
 * parameter change writes every value back to the configuration and raises OnSettingsChanged; the
 * constructor does this once at the end. AutofocusSettingsDummyVM is the same view model built on
 * a default configuration.
 */
using System;
using ElvoTra.Base;
using ElvoTra.COM.Sequencer.Autofocus;

namespace ElvoTra.ParticleScout.Measurement.VM {
	class AutofocusSettingsDummyVM : AutofocusSettingsVM
	{
		public AutofocusSettingsDummyVM() : base(new AutofocusConfiguration()) { }
	}

	public class AutofocusSettingsVM : VMBase {
		private readonly AutofocusConfiguration config;

		public event Action OnSettingsChanged;

		public AutofocusSettingsVM(AutofocusConfiguration aConfig) {
			config = aConfig;
			this.Range = new DoubleRangeParameter("Z-Axis Range [µm]");
			// Example: center 50 and maximum range 20 give 40..60; updateConfig turns that back
			// into span 20 and center 50.
			this.Range.ValueMin.Value = aConfig.Center - (aConfig.MaximumRange / 2);
			this.Range.ValueMax.Value = aConfig.Center + (aConfig.MaximumRange / 2);
			this.Range.StringFormat = "F1";

			// Integration time has a lower bound of 0.002 s and no practical upper bound; the step
			// size multiplier is limited to 0.2..5.
			this.MinimalIntegrationTime = new DoubleParameter("Min. Integration Time [s]", 0.002, double.MaxValue, aConfig.MinimalIntegrationTime);
			this.MinimalIntegrationTime.StringFormat = "F4";

			this.StepSizeMultiplier = new DoubleParameter("Step Size Multiplier", 0.2, 5, aConfig.StepSizeMultiplier);
			this.StepSizeMultiplier.StringFormat = "F1";

			this.Range.OnParameterChanged += () => this.doSettingsChanged();
			this.MinimalIntegrationTime.OnParameterChanged += () => this.doSettingsChanged();
			this.StepSizeMultiplier.OnParameterChanged += () => this.doSettingsChanged();

			this.SpectralMask = new StringParameter("Spectral Mask", aConfig.SpectralMask);
			this.SpectralMask.OnParameterChanged += () => this.doSettingsChanged();
			// A new mask string is accepted only if RangeMaskHelper validates it, and that check
			// shows an info dialog when the string is invalid.
			this.SpectralMask.OnIsNewValueAllowed += (aNewValue) => this.isSpectralMaskChangeAllowed(aNewValue);

			this.EditMaskCommand = new ActionCommand(editMask);
			
			this.doSettingsChanged();
		}

		private void doSettingsChanged() {
			updateConfig();
			OnSettingsChanged?.Invoke();
		}

		public DoubleRangeParameter Range { get; private set; }
		public DoubleParameter MinimalIntegrationTime { get; private set; }
		public DoubleParameter StepSizeMultiplier { get; private set; }

		public StringParameter SpectralMask { get; private set; }
		public ActionCommand EditMaskCommand { get; }

		/// <summary>
		/// Opens the mask editor with the current mask. A cancelled editor (null) leaves the mask
		/// unchanged; an accepted mask is set through SpectralMask.Value, the same path as a typed
		/// value.
		/// </summary>
		private void editMask() {
			RangeMask userKnownSpectralMask = RangeMaskHelper.MaskStringToRangeMask(SpectralMask.Value);
			var mask = ElvoTra.Base.UI.GraphViewer.EditSpectralMask.GetMaskFromUserOrNull("Auto Focus Mask", userKnownSpectralMask, AutofocusConfiguration.DefaultMaskRange);
			if (mask != null) {
				SpectralMask.Value = RangeMaskHelper.RangeMaskToMaskString(mask);
			}
		}

		private bool isSpectralMaskChangeAllowed(string aNewValue) {
			return RangeMaskHelper.CheckMaskStringAndShowInfoDialogIfWrong(aNewValue);
		}

		/// <summary>
		/// Writes all five settings on every change, not just the one that changed.
		/// </summary>
		private void updateConfig() {
			double min = Range.ValueMin.Value;
			double max = Range.ValueMax.Value;
			double span = max - min;
			double center = (max + min) / 2;

			config.MinimalIntegrationTime = MinimalIntegrationTime.Value;
			config.StepSizeMultiplier = StepSizeMultiplier.Value;
			config.MaximumRange = span;
			config.Center = center;
			config.SpectralMask = SpectralMask.Value;
		}
	}
}
