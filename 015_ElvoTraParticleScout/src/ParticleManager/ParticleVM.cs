/*
 * Wraps one Particle for display by copying its name, flag, selection state and first material
 * name into properties that call PropChanged only when a value differs. The constructor runs the
 * three Update methods once, and callers run them again after the particle changes. Preview and
 * spectrum images are rendered again on every read. The spectrum pair is reported through Changed
 * only when the particle's first spectrum differs from the one seen last.
 */
using System.Windows;
using System.Windows.Media;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public class ParticleVM : VMBase
    {
        public ParticleVM(Particle aParticle)
        {
            Particle = aParticle;
            UpdateSelection();
            UpdateFlag();
            UpdateProperties();
        }

        /// <summary>
        /// Spectrum seen at the last UpdateProperties call, kept so that a repeated update with the
        /// same spectrum reports nothing.
        /// </summary>
        private ArbitrarySpacedRamanSpectrumDB lastSpectrum;

        public void UpdateFlag()
        {
            IsFlagged = Particle.IsFlagged;
        }

        public void UpdateSelection()
        {
            IsSelected = Particle.IsSelected;
        }

        public void UpdateProperties()
        {
            Name = Particle.Name;
            // Takes the material of the first spectrum entry; an empty list or a missing material
            // gives a null Material rather than an exception.
            Material = Particle.ParticleSpectrumList.FirstOrNull()?.Material?.Name;
            updateSpectrumGUIIfSpectrumChanged();
        }
        public Particle Particle { get; }

        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    PropChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Converts the preview's RgbMat to a new bitmap on every read and freezes it, which makes
        /// it read-only and usable from threads other than the one that created it; null when there
        /// is no preview image.
        /// </summary>
        public ImageSource Image
        {
            get
            {
                if (Particle.PreviewImage == null) return null;
                var previewImageDrawable = Particle.PreviewImage.RgbMat.ToWriteableBitmap();
                previewImageDrawable.Freeze();
                return previewImageDrawable;
            }
        }

        private bool isFlagged;

        public bool IsFlagged
        {
            get { return isFlagged; }
            set
            {
                if (isFlagged != value)
                {
                    isFlagged = value;
                    PropChanged(nameof(IsFlagged));
                }
            }
        }

        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    PropChanged(nameof(IsSelected));
                }
            }
        }

        private string detailInfo;

        public string DetailInfo
        {
            get { return detailInfo; }
            set
            {
                if (detailInfo != value)
                {
                    detailInfo = value;
                    PropChanged(nameof(DetailInfo));
                }
            }
        }

        private string detailInfo2;

        public string DetailInfo2
        {
            get { return detailInfo2; }
            set
            {
                if (detailInfo2 != value)
                {
                    detailInfo2 = value;
                    PropChanged(nameof(DetailInfo2));
                }
            }
        }
        public bool HasSpectrum => Particle.FirstSpectrumAndMaterial?.Spectrum != null;

        public ImageSource Spectrum
        {
            get
            {
                if (!HasSpectrum) return null;
                // Renders the first spectrum into a 180 by 40 pixel Mat, which is disposed once it
                // has been copied into the bitmap.
                var aMat = Drawer.CreateSpectrumImage(180, 40, Particle.FirstSpectrumAndMaterial.Spectrum);
                var previewImage = aMat.ToWriteableBitmap();
                aMat.Dispose();
                previewImage.Freeze();
                return previewImage;
            }
        }

        private string material;

        public string Material
        {
            get { return material; }
            set
            {
                if (material != value)
                {
                    material = value;
                    PropChanged(nameof(Material));
                }
            }
        }

        /// <summary>
        /// Compares the particle's current first spectrum with lastSpectrum using != and, when they
        /// differ, reports both HasSpectrum and Spectrum through Changed. For example, losing a
        /// spectrum turns a non-null lastSpectrum into null and counts as a change, while two
        /// updates in a row with no spectrum report nothing.
        /// </summary>
        private void updateSpectrumGUIIfSpectrumChanged()
        {
            var changed = false;
            if (!Particle.HasSpectrum)
            {
                if (lastSpectrum != null) changed = true;
                lastSpectrum = null;
            }
            else
            {
                var newSpectrum = Particle.FirstSpectrumAndMaterial.Spectrum;
                if (lastSpectrum != newSpectrum) changed = true;
                lastSpectrum = newSpectrum;
            }
            if (changed)
            {
                Changed(nameof(HasSpectrum));
                Changed(nameof(Spectrum));
            }

        }

        public override string ToString()
        {
            return "Particle Name: " + Name;
        }
    }
}
