/*
 * Holds the brightness and contrast settings of the image view, which default to 0 and 1, and
 * raises OnSettingsChanged whenever either value changes or is reset.
 */
using System;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.FindParticles
{
    public class ImageSettingsVM : VMBase
    {
        public ActionCommand ResetCommand { get; }

        private double brightness;
        private double contrast = 1;

        public double Brightness
        {
            get => this.brightness;
            set
            {
                // Setting an equal value raises neither the property notification nor
                // OnSettingsChanged.
                if (this.brightness != value)
                {
                    this.brightness = value;
                    PropChanged(nameof(Brightness));
                    OnSettingsChanged?.Invoke();
                }
            }
        }

        public double Contrast
        {
            get => this.contrast;
            set
            {
                if (contrast != value)
                {
                    this.contrast = value;
                    PropChanged(nameof(Contrast));
                    OnSettingsChanged?.Invoke();
                }
            }
        }

        public event Action OnSettingsChanged;

        public ImageSettingsVM()
        {
            this.ResetCommand = new ActionCommand(() =>
            {
                reset();
            });
        }

        private void reset()
        {
            // The fields are written directly so the setters do not fire; listeners get one
            // OnSettingsChanged for both values instead of up to two.
            this.brightness = 0;
            this.contrast = 1;
            Changed(nameof(Brightness));
            Changed(nameof(Contrast));
            OnSettingsChanged?.Invoke();
        }
    }
}
