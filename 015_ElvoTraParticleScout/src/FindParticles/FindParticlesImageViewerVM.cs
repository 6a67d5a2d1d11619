/*
 * View model for the particle finder's viewer. It exposes the viewer list and the image settings
 * passed in, its own mask settings, and a mask opacity. Assigning MaskOpacity a new value notifies
 * bindings and raises OnOpacityChanged. SetOpacity sets the value for the owning code without
 * raising that event.
 */
using System;
using ElvoTra.Base;
using ElvoTra.ParticleScout.ImageViewer;

namespace ElvoTra.ParticleScout.FindParticles
{
    public class FindParticlesImageViewerVM : VMBase
    {
        private double maskOpacity;

        public DisplayAdaptedImageListVM DisplayAdaptedImageListVM { get; }
        public ImageSettingsVM ImageSettingsVM { get; }
        public MaskSettingsVM MaskSettingsVM { get; } = new MaskSettingsVM();

        public FindParticlesImageViewerVM(DisplayAdaptedImageListVM aDisplayAdaptedImageListVM, ImageSettingsVM aImageSettingsVM)
        {
            this.DisplayAdaptedImageListVM = aDisplayAdaptedImageListVM;
            this.ImageSettingsVM = aImageSettingsVM;
        }

        public void SetOpacity(double aOpacity)
        {
            maskOpacity = aOpacity;
            Changed(nameof(this.MaskOpacity));
        }

        public double MaskOpacity
        {
            set
            {
                // Equal values are ignored, so a binding that writes back the same value raises
                // nothing.
                if (this.maskOpacity != value)
                {
                    this.maskOpacity = value;
                    this.PropChanged(nameof(this.MaskOpacity));
                    this.OnOpacityChanged?.Invoke();
                }
            }
            get => this.maskOpacity;
        }

        public event Action OnOpacityChanged;
    }
}
