/*
 * Holds what the detail panel shows for the current particle selection: a name, a preview bitmap,
 * one spectrum series in a graph viewer, a property list, statistics for multiple particles and a
 * command to move to a particle. UpdateVM with a list chooses between the single-particle path,
 * the multi-selection path and a cleared state. The single-particle path fills each part through
 * its own set method, which overwrites or clears that part. Property setters raise change
 * notifications only when the value actually changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Measurement;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public class ParticleDetailVM : VMBase
    {
        #region public

        /// <summary>
        /// Static and shared by every instance. It must be set before UpdateVM runs, because the
        /// move command is only built when this is non-null at that moment.
        /// </summary>
        public static IMoveToPosition MoveToPosition;

        public Base.UI.GraphViewer.GraphViewerVM GraphViewerVM { get; } = new Base.UI.GraphViewer.GraphViewerVM();

        public ParticleDetailVM()
        {
            init();
        }

        /// <summary>
        /// The image and the move command are only set when the particle has the data for them;
        /// otherwise they are cleared. UpdateVM(List) also clears first for multiple selections.
        /// </summary>
        public void UpdateVM(Particle aParticle, ArbitrarySpacedRamanSpectrumDB aSpectrumOrNull, Material aMaterialOrNull)
        {
            Name = "Particle " + aParticle.Name;
            setThumbnailImage(aParticle);
            setSpectrum(aSpectrumOrNull);
            setProperties(aParticle, aMaterialOrNull);
            setMoveToCommand(aParticle);
        }

        public void UpdateVM(List<Particle> aParticles)
        {
            if (aParticles.Count == 1)
            {
                // Statistics belong only to multi-selections and the single-particle update does
                // not touch them, so they are cleared here.
                Statistics = null;
                var particle = aParticles.First();
                UpdateVM(particle, particle.FirstSpectrumAndMaterial?.Spectrum, particle.FirstSpectrumAndMaterial?.Material);
            }
            else
            {
                if (aParticles.Count > 1)
                {
                    ClearVM();
                    Name = aParticles.Count + " Selected Particles";
                    Statistics = StatisticsHelper.GetStatistics(aParticles);
                }
                else
                {
                    ClearVM();
                }
            }
        }

        public void ClearVM()
        {
            Name = null;
            ParticleImage = null;
            // Only the series' data is cleared; the series object stays in the graph viewer's
            // list.
            ramanData.Spectrum = null;
            MoveToParticleCommand = null;
            // Cleared in place rather than replaced, because the Properties getter always returns
            // this same collection.
            Properties.Clear();
            Statistics = null;
        }

        public ActionCommand MoveToParticleCommand
        {
            get { return moveToParticleCommand; }
            set
            {
                // Reference comparison: assigning a new but equivalent object still raises the
                // notification.
                if (!ReferenceEquals(moveToParticleCommand, value))
                {
                    moveToParticleCommand = value;
                    PropChanged(nameof(MoveToParticleCommand));
                }
            }
        }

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

        public WriteableBitmap ParticleImage
        {
            get { return particleImage; }
            set
            {
                if (!ReferenceEquals(particleImage, value))
                {
                    particleImage = value;
                    PropChanged(nameof(ParticleImage));
                }
            }
        }

        public List<StatisticsPropertyVM> Statistics
        {
            get { return statistics; }
            set
            {
                if (!ReferenceEquals(statistics, value))
                {
                    statistics = value;
                    PropChanged(nameof(Statistics));
                }
            }
        }

        #endregion
        //################################################################
        #region private

        private readonly Base.UI.GraphViewer.DisplaySpectrum ramanData = new Base.UI.GraphViewer.DisplaySpectrum();
        private System.Collections.ObjectModel.ObservableCollection<PropertyBaseVM> _properties = new System.Collections.ObjectModel.ObservableCollection<PropertyBaseVM>();
        private ActionCommand moveToParticleCommand;
        public System.Collections.ObjectModel.ObservableCollection<PropertyBaseVM> Properties { get { return _properties; } }
        private string name;
        private WriteableBitmap particleImage;
        private List<StatisticsPropertyVM> statistics;

        private void init()
        {
            GraphViewerVM.SetIgnoreZoomRangeAndHideRayleigh();
        }

        private void setThumbnailImage(Particle aParticle)
        {
            if (aParticle.PreviewImage != null)
            {
                var bitmap = aParticle.PreviewImage.ToWriteableBitmap();
                // Freezing makes the WPF bitmap read-only, which lets it be used on threads other
                // than the one that created it.
                bitmap.Freeze();
                ParticleImage = bitmap;
            }
            else
            {
                ParticleImage = null;
            }
        }

        private void setSpectrum(ArbitrarySpacedRamanSpectrumDB aSpectrumOrNull)
        {
            if (aSpectrumOrNull != null)
            {
                // The same resampling and display preprocessing as the thumbnail in Drawer, so the
                // graph and the thumbnail show the same data.
                var spectrum = ArbitrarySpacedHelper.CreateEquidistantRamanSpectrum(aSpectrumOrNull);

                // Apply global preprocessing for display
                spectrum = SpectrumPreProcessingForDisplay.Convert(spectrum);

                ramanData.Spectrum = spectrum.ToSpectrumWithCaption();
                // One DisplaySpectrum instance is reused, and this check keeps it from being added
                // twice across updates.
                if (GraphViewerVM.DataSeriesList.Contains(ramanData) == false)
                {
                    GraphViewerVM.DataSeriesList.Add(ramanData);
                }

                // Use the display range if available
                var displayRange = SpectrumPreProcessingForDisplay.GetDisplayRange();
                if (displayRange != null)
                {
                    // Both zoom actions are optional delegates and are skipped when not set.
                    GraphViewerVM.ZoomX?.Invoke(displayRange);
                    GraphViewerVM.AutoZoomY?.Invoke();
                }
            }
            else
            {
                ramanData.Spectrum = null;
            }

        }

        private void setProperties(Particle aParticle, Material aMaterialOrNull)
        {
            var properties = new List<PropertyBaseVM>();
            if (aMaterialOrNull != null)
                properties.Add(new MaterialPropertyTypeVM(aMaterialOrNull));

            var spectrumProperties = aParticle.FirstSpectrumAndMaterial?.SpectrumProperties;
            if (spectrumProperties != null)
            {
                properties.Add(new SpectrumPropertiesPropertyTypeVM(spectrumProperties));
            }

            var shapeOrTileProperties = PropertyVMCreator.CreatePropertyVMs(aParticle.Properties);
            properties.AddRange(shapeOrTileProperties);

            if (aParticle.VisualCenterPoint != null)
            {
                properties.Add(new RealPositionPropertyVM(aParticle.VisualCenterPoint, "Visual Center Point"));
            }

            // The comparer matches entries by Name, since every call builds new view model
            // objects. The list is built in this order: material, spectrum properties, the
            // particle's own properties, then the visual center point.
            Properties.MergeListIntoObservableCollection(properties, (x, y) => x.Name == y.Name);
        }

        private void setMoveToCommand(Particle aParticle)
        {
            if (MoveToPosition != null && aParticle.VisualCenterPoint != null)
            {
                // The lambda captures aParticle, so each update needs a new command; without a
                // visual center point or a mover, the command is null.
                MoveToParticleCommand = new ActionCommand(() => { MoveToPosition.MoveToParticle(aParticle); });
            }
            else
            {
                MoveToParticleCommand = null;
            }
        }

        #endregion
    }

    public class DummyParticleDetailVM : ParticleDetailVM
    {
        public DummyParticleDetailVM()
        {
            // A single-element list goes through the single-particle path of UpdateVM.
            UpdateVM(new List<Particle> { ParticleExtensions.CreateDummyParticle(0) });
        }
    }
}
