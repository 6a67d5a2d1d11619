/*
 * Lets the user edit positioner offset and hysteresis corrections through four DoubleParameters
 * and two flags, all backed by one shared OffsetAndHysteresisSettings. Any change to a parameter
 * or flag calls onParameterChanged, which copies every value into that settings object in one pass
 * and then raises OnSettingsChanged. The constructor loads the hysteresis values and hysteresis
 * flag from the settings, but shows both offsets as 0 and UseOffset as false whatever the settings
 * hold.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Measurement.VM
{
    using System;
    using ElvoTra.COM.Positioner;

    internal class SamplePositionerSettingsDummyVM : SamplePositionerSettingsVM
    {
        public SamplePositionerSettingsDummyVM() : base(new OffsetAndHysteresisSettings
        {
            UseHysteresis = true,
            XHysteresis = -30,
            YHysteresis = 30,

            UseOffset = true,
            XOffset = 5,
            YOffset = 20
        })
        {
            
        }
    }

    public class SamplePositionerSettingsVM : VMBase
    {
        private readonly OffsetAndHysteresisSettings config;

        public DoubleParameter XHysteresis { get; private set; }

        public DoubleParameter YHysteresis { get; private set; }

        public DoubleParameter XOffset { get; private set; }

        public DoubleParameter YOffset { get; private set; }

        private bool useHysteresis = true;
        public bool UseHysteresis
        {
            get => this.useHysteresis;
            set
            {
                if (this.useHysteresis != value)
                {
                    this.useHysteresis = value;
                    this.PropChanged(nameof(this.UseHysteresis));
                    this.onParameterChanged();
                }
            }
        }


        private bool useOffset;
        public bool UseOffset
        {
            get => this.useOffset;
            set
            {
                if (this.useOffset != value)
                {
                    this.useOffset = value;
                    this.PropChanged(nameof(this.UseOffset));
                    this.onParameterChanged();
                }
            }
        }


        public SamplePositionerSettingsVM(OffsetAndHysteresisSettings aConfig)
        {
            this.config = aConfig;

            this.XOffset = new DoubleParameter("Offset X");
            this.XOffset.StringFormat = "F1";
            this.XOffset.Value = 0;
            // The handler is attached only after the starting value is assigned, so that
            // assignment cannot reach onParameterChanged; the same order is used for the other
            // three parameters.
            this.XOffset.OnParameterChanged += this.onParameterChanged;

            this.YOffset = new DoubleParameter("Offset Y");
            this.YOffset.StringFormat = "F1";
            this.YOffset.Value = 0;
            this.YOffset.OnParameterChanged += this.onParameterChanged;

            this.XHysteresis = new DoubleParameter("Hysteresis Correction X");
            // The -100 to 0 limits apply to X only; the Y parameter below is created without
            // SetMaximum or SetMinimum.
            this.XHysteresis.SetMaximum(0);
            this.XHysteresis.SetMinimum(-100);
            this.XHysteresis.StringFormat = "F1";
            this.XHysteresis.Description = "Only values between -100 and 0 are allowed.";
            this.XHysteresis.Value = aConfig.XHysteresis;
            this.XHysteresis.OnParameterChanged += this.onParameterChanged;

            this.YHysteresis = new DoubleParameter("Hysteresis Correction Y");
            this.YHysteresis.StringFormat = "F1";
            this.YHysteresis.Value = aConfig.YHysteresis;
            this.YHysteresis.OnParameterChanged += this.onParameterChanged;

            // The backing field starts as true, so this assignment takes the setter's change path
            // only when the settings hold false. In that case onParameterChanged writes the whole
            // current state into the settings, including the zero offsets and UseOffset false, and
            // raises OnSettingsChanged. UseOffset = false never changes the field, because it
            // already starts false.
            this.UseHysteresis = aConfig.UseHysteresis;
            this.UseOffset = false;
        }

        public event Action OnSettingsChanged;
        private void onParameterChanged()
        {
            this.updateConfig();
            this.OnSettingsChanged?.Invoke();
        }

        /// <summary>
        /// Copies all six values every time, not just the changed one, so after any single change
        /// the settings object matches the view model as a whole.
        /// </summary>
        private void updateConfig()
        {
            this.config.XOffset = this.XOffset.Value;
            this.config.YOffset = this.YOffset.Value;

            this.config.UseOffset = this.UseOffset;

            this.config.XHysteresis = this.XHysteresis.Value;
            this.config.YHysteresis = this.YHysteresis.Value;
            this.config.UseHysteresis = this.UseHysteresis;
        }
    }
}
