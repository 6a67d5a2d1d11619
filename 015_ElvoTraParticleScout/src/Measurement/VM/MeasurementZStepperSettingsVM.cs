/*
 * Lets the user edit the Z measurement settings of a shared SpectrumMeasurementSettings object,
 * writing each change straight into that object rather than keeping copies. The mode property
 * reads and writes the settings directly. The true-surface flag is stored only when the
 * constructor was told that mode is available; otherwise the constructor forces it to false. The
 * fixed Z position is mirrored into a DoubleParameter and copied back on each parameter change.
 */
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Measurement.VM
{
    internal class MeasurementZStepperSettingsDummyVM : MeasurementZStepperSettingsVM
    {
        public MeasurementZStepperSettingsDummyVM() : base(new SpectrumMeasurementSettings(), true)
        {
            
        }
    }

    public class MeasurementZStepperSettingsVM : VMBase
    {
        private readonly SpectrumMeasurementSettings measurementSettings;

        public MeasurementZStepperSettingsVM(SpectrumMeasurementSettings aMeasurementSettings, bool aZMeasurementModeTrueSurfaceAvailable)
        {
            this.measurementSettings = aMeasurementSettings;

            this.FixZPosition = new DoubleParameter("Z Position");
            this.FixZPosition.StringFormat = "F2";
            this.FixZPosition.Value = this.measurementSettings.FixZPosition;
            this.FixZPosition.OnParameterChanged += () => this.fixZPosition_OnParameterChanged();

            this.ZMeasurementModeTrueSurfaceAvailable = aZMeasurementModeTrueSurfaceAvailable;
            // Forcing the flag off here matches the setter below, which refuses to store true
            // while the mode is unavailable.
            if (!this.ZMeasurementModeTrueSurfaceAvailable)
            {
                aMeasurementSettings.ZMeasurementModeTrueSurface = false;
            }
        }

        public ZMeasurementMode ZMeasurementMode
        {
            get => this.measurementSettings.MeasurementMode;
            set
            {
                if (this.measurementSettings.MeasurementMode != value)
                {
                    this.measurementSettings.MeasurementMode = value;
                    this.PropChanged(nameof(this.ZMeasurementMode));
                }
            }
        }

        public bool ZMeasurementModeTrueSurfaceAvailable { get; }

        public bool ZMeasurementModeTrueSurface
        {
            get => this.measurementSettings.ZMeasurementModeTrueSurface;
            set
            {
                if (this.measurementSettings.ZMeasurementModeTrueSurface != value)
                {
                    if (this.ZMeasurementModeTrueSurfaceAvailable)
                    {
                        this.measurementSettings.ZMeasurementModeTrueSurface = value;
                    }

                    // PropChanged fires even when the store was refused, so bindings re-read the
                    // getter and show the unchanged stored value.
                    this.PropChanged(nameof(this.ZMeasurementModeTrueSurface));
                }
            }
        }


        public DoubleParameter FixZPosition { get; }

        private void fixZPosition_OnParameterChanged()
        {
            this.measurementSettings.FixZPosition = this.FixZPosition.Value;
        }
    }
}
