/*
 * Drives a two-step particle search over one image: in the mask step a mask is built on the image,
 * and moving on to the filter step computes particle properties from that mask and hands them to
 * the particle filter. SetImage must be called first; it resets all state, creates an empty
 * exclusion mask if none is given, and starts the mask step. Every step change goes through
 * setStep, which detaches and clears the old step, attaches and fills the new one, and then
 * refreshes the viewer. The viewer, the mask integrator and the filter integrator all work on the
 * image reference and particle list held here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OpenCvSharp;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.FindParticles.Algorithm;
using ElvoTra.ParticleScout.FindParticles.CreateMask;
using ElvoTra.ParticleScout.FindParticles.ParticleFilter;
using ElvoTra.ParticleScout.Formula;
using ElvoTra.ParticleScout.ImageViewer;

namespace ElvoTra.ParticleScout.FindParticles
{
    internal class FindParticlesIntegrator
    {
        public FindParticlesVM VM { get; }
        public event Action OnNavigatedAway;

        private readonly CreateMaskIntegrator createMaskIntegrator;
        private readonly ParticleFilterIntegrator particleFilterIntegrator;
        private readonly FindParticlesImageViewer imageViewer;
        /// <summary>
        /// Undefined until SetImage starts the mask step, and set back to Undefined by clear.
        /// </summary>
        private FindParticlesStep currentStep = FindParticlesStep.Undefined;

        private RgbImageWithCoordinates imageReference = null;
        /// <summary>
        /// Exclusion mask used when finding particles; exclusionMaskSelfCreated records whether it
        /// was made here, so clear disposes only masks this class created and leaves a caller's
        /// mask alone.
        /// </summary>
        private ImageMask exclusionMaskReferenceOrNull = null;
        private bool exclusionMaskSelfCreated = false;
        private List<ParticleWithProperties> allParticles = new List<ParticleWithProperties>();

        public FindParticlesIntegrator(FindParticlesConfiguration aConfiguration, QuickFilterConfiguration aQuickFilterConfig)
        {
            createMaskIntegrator = new CreateMaskIntegrator(aConfiguration);
            imageViewer = new FindParticlesImageViewer(aConfiguration);
            particleFilterIntegrator = new ParticleFilterIntegrator(aQuickFilterConfig, aConfiguration);

            VM = new FindParticlesVM(createMaskIntegrator.VM, particleFilterIntegrator.VM, imageViewer.VM);
        }

        /// <summary>
        /// Only the change from CreateMask to FilterParticles recalculates particles; a given
        /// aMaskOrNull replaces the mask the mask integrator would compute and is disposed after
        /// use.
        /// </summary>
        private void setStep(FindParticlesStep nextStep, ImageMask aMaskOrNull = null)
        {
            // Because an unchanged step returns here, SetMask has to step back to CreateMask
            // before it can recalculate.
            if (currentStep == nextStep)
            {
                return;
            }

            if (currentStep == FindParticlesStep.CreateMask && nextStep == FindParticlesStep.FilterParticles)
            {
                try
                {
                    ProgressHelper.ShowRunTask("Calculating Particles", (progress) =>
                    {
                        var cancellationTokenSource = progress.GetOrCreateCTS();
                        if (aMaskOrNull == null)
                        {
                            using (var mask = createMaskIntegrator.CalculateMask(cancellationTokenSource.Token))
                            {
                                calculateParticleProperties(cancellationTokenSource.Token, mask);
                            }
                        }
                        else
                        {
                            calculateParticleProperties(cancellationTokenSource.Token, aMaskOrNull);
                            aMaskOrNull.Dispose();
                        }
                    });
                }
                catch (OperationCanceledException)
                {
                    // On cancellation the current step and its event subscriptions stay as they
                    // were.
                    return;
                }
            }

            // The order matters: clearCurrentStep reads currentStep to know which handlers to
            // detach, so currentStep is updated only after both calls.
            clearCurrentStep();
            initializeNextStep(nextStep);
            this.currentStep = nextStep;
            VM.SetStepSilent(currentStep);
            updateDisplayImage();
        }

        private void clearCurrentStep()
        {
            if (currentStep == FindParticlesStep.CreateMask)
            {
                this.createMaskIntegrator.OnImageRegionMaskChanged -= onImageRegionMaskChanged;
                this.createMaskIntegrator.Clear();
            }
            else if (currentStep == FindParticlesStep.FilterParticles)
            {
                this.particleFilterIntegrator.OnMaskChanged -= ParticleFilterIntegratorMaskChanged;
                this.particleFilterIntegrator.Clear();
            }
        }

        private void initializeNextStep(FindParticlesStep nextStep)
        {
            if (nextStep == FindParticlesStep.CreateMask)
            {
                if (this.imageReference == null)
                {
                    throw new Exception("imageReference is null");
                }

                this.createMaskIntegrator.OnImageRegionMaskChanged += onImageRegionMaskChanged;
                // Only the first entry after SetImage, coming from Undefined, passes true;
                // returning to the mask step from the filter step passes false.
                bool raiseContrastPerspectiveChanged = currentStep == FindParticlesStep.Undefined;
                this.createMaskIntegrator.SetImage(new RgbImage(this.imageReference.RgbMat), this.exclusionMaskReferenceOrNull, raiseContrastPerspectiveChanged);
            }
            else if (nextStep == FindParticlesStep.FilterParticles)
            {
                if (this.imageReference == null)
                {
                    throw new Exception("imageReference is null");
                }

                // The user-defined material is reset each time the filter step is entered.
                this.particleFilterIntegrator.VM.UserDefinedMaterial.Value = null;
                this.particleFilterIntegrator.OnMaskChanged += ParticleFilterIntegratorMaskChanged;
                this.particleFilterIntegrator.SetParticleList(this.allParticles, this.imageReference.RgbMat.Size());
            }
        }

        private void ParticleFilterIntegratorMaskChanged(ImageMask mask)
        {
            this.imageViewer.SetMask(mask);
        }

        private void viewerROIChanged(ViewerImageWithTransformation aViewerImageWithCoordinates)
        {
            var vim = aViewerImageWithCoordinates ?? throw new ArgumentNullException(nameof(aViewerImageWithCoordinates));

            if (currentStep == FindParticlesStep.CreateMask)
            {
                this.createMaskIntegrator.UpdateImageVisibleInViewer(vim.Image, vim.Transformation);
            }
            else if (currentStep == FindParticlesStep.FilterParticles)
            {
                // In the filter step only the current filter mask is pushed to the viewer again; a
                // null mask leaves the viewer unchanged.
                var mask = this.particleFilterIntegrator.GetMaskReferenceOrNull();
                if (mask != null)
                {
                    this.imageViewer.SetMask(mask);
                }
            }
        }

        private void onImageRegionMaskChanged(ImageMask mask, Transformation transformation)
        {
            imageViewer.SetMaskWithTransformation(mask, transformation);
        }

        public void SetImage(RgbImageWithCoordinates aImageReference, ImageMask aExclusionMaskReferenceOrNull)
        {
            // clear detaches the viewer handler and ends the previous step, so repeated SetImage
            // calls do not stack subscriptions.
            clear();

            VM.SetStepSilent(FindParticlesStep.CreateMask);
            imageReference = aImageReference;

            this.exclusionMaskReferenceOrNull = aExclusionMaskReferenceOrNull;
            if (exclusionMaskReferenceOrNull == null)
            {
                // Without a given exclusion mask, an all-zero single-channel mask of the image
                // size is created, so the code after SetImage always has a mask of matching size.
                exclusionMaskReferenceOrNull = new ImageMask(new Mat(aImageReference.RgbMat.Size(), MatType.CV_8UC1, Scalar.All(0)));
                exclusionMaskSelfCreated = true;
            }
            else
            {
                exclusionMaskSelfCreated = false;
            }


            imageViewer.SetImage(new RgbImage(this.imageReference.RgbMat), exclusionMaskReferenceOrNull);
            // Coming from Undefined, this only initializes the mask step; no particles are
            // computed yet.
            setStep(FindParticlesStep.CreateMask);

            // The viewer handler is attached last, and updateDisplayImage then syncs the current
            // view once by hand.
            imageViewer.OnRGBImageDisplayedChanged += viewerROIChanged;

            updateDisplayImage();
        }

        private void updateDisplayImage()
        {
            // Replays the viewer's current image through viewerROIChanged, so the active step gets
            // it without waiting for the viewer event.
            var displayImage = this.imageViewer.GetViewerImageOrNull();
            if (displayImage != null)
            {
                viewerROIChanged(displayImage);
            }
        }

        private void clear()
        {
            this.imageViewer.OnRGBImageDisplayedChanged -= viewerROIChanged;

            this.imageViewer.ClearImage();
            // Switching to Undefined runs clearCurrentStep for the active step before the image
            // reference is dropped.
            setStep(FindParticlesStep.Undefined);
            this.imageReference = null;
            if (exclusionMaskSelfCreated)
            {
                exclusionMaskReferenceOrNull?.Dispose();
                this.exclusionMaskSelfCreated = false;
            }
            this.exclusionMaskReferenceOrNull = null;

            this.allParticles = new List<ParticleWithProperties>();
        }

        private void calculateParticleProperties(CancellationToken ct, ImageMask mask)
        {
            // Particles are found on the given mask together with the exclusion mask; each keeps
            // its detection index so the order can be restored after conversion.
            var indexedParticleProperties = ParticlePropertiesCalculator.FindParticlesOnMask(mask, exclusionMaskReferenceOrNull, ct, true)
                .Select((x, i) => new { Property = x, Index = i })
                .ToList();

            // The previous particles are disposed before the new list replaces them.
            allParticles.ForEach(x => x.Particle.Dispose());

            if (this.imageReference == null)
            {
                throw new Exception("imageReference is null");
            }
            var transformation = this.imageReference.GetTransformation();

            // The conversion to real coordinates uses the image transformation and runs through
            // AsElvoTraParallel with the same cancellation token.
            var converted = indexedParticleProperties.AsElvoTraParallel(ct).Select(x => new
            {
                ParticleWithProperty = new ParticleWithProperties(ParticleToReal.ConvertParticlePropertiesToParticleReal(x.Property, transformation, this.imageReference),
                x.Property.IsEdgeParticle, x.Property.ContourPoints),
                x.Index
            }).ToList();

            // Sorting by the captured index makes the result independent of the order in which
            // converted items arrive; descending order reverses detection order, so indices 0, 1,
            // 2 end up as 2, 1, 0.
            this.allParticles = converted.OrderByDescending(x => x.Index).Select(x => x.ParticleWithProperty).ToList();
        }

        /// <summary>
        /// Returns true whenever it starts from the mask step, even if the calculation is then
        /// cancelled; returns false from any other step.
        /// </summary>
        public bool SetNextStep()
        {
            if (currentStep == FindParticlesStep.CreateMask)
            {
                setStep(FindParticlesStep.FilterParticles);
                return true;
            }
            return false;
        }

        public bool HasPreviousStep()
        {
            return currentStep == FindParticlesStep.FilterParticles;
        }

        public void SetPreviousStep()
        {
            // From the filter step this clears the filter and sets the mask step up again; from
            // the mask step it does nothing.
            setStep(FindParticlesStep.CreateMask);
        }

        public List<Particle> GetResults()
        {
            return this.particleFilterIntegrator.GetFilteredParticleList();
        }

        public string GetCustomMaterialOrNull()
        {
            return this.particleFilterIntegrator.VM.UserDefinedMaterial.Value;
        }

        public void NavigateAway()
        {
            // clear releases the image, masks and particles before the dialog flag is reset and
            // listeners are told.
            this.clear();
            VM.ParticleFilterVM.QuickFilterUserDialogOpen = false;
            OnNavigatedAway?.Invoke();
        }

        /// <summary>
        /// From the filter step the mask step is entered first, so the second call recalculates the
        /// particles with aMask; from the mask step it moves forward with aMask directly.
        /// </summary>
        public void SetMask(ImageMask aMask)
        {
            if (currentStep == FindParticlesStep.FilterParticles)
            {
                this.setStep(FindParticlesStep.CreateMask);
                this.setStep(FindParticlesStep.FilterParticles, aMask);
            }
            if (currentStep != FindParticlesStep.FilterParticles)
            {
                this.setStep(FindParticlesStep.FilterParticles, aMask);
            }
        }
    }
}
