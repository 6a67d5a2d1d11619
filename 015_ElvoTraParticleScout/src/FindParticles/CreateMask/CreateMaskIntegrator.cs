/*
 * Computes a particle mask from an RGB image, either by a grey-value threshold or by watershed,
 * with an optional exclusion mask. SetImage stores the full image and can auto-tune the threshold
 * and bright/dark choice first. UpdateImageVisibleInViewer stores a clone of the region shown in
 * the viewer. Any settings change triggers a debounced preview that masks only that region and
 * publishes it through OnImageRegionMaskChanged. CalculateMask does the full-size result on
 * demand. Clear stops the preview worker before dropping the image references.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm.Watershed;
using ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.FindParticles.Algorithm;
using ElvoTra.ParticleScout.ImageViewer;

namespace ElvoTra.ParticleScout.FindParticles.CreateMask
{
    /// <summary>
    /// Owns the watershed integrator and the preview worker. Its view model, the threshold view
    /// model and the watershed preview settings all feed the same preview trigger.
    /// </summary>
    class CreateMaskIntegrator
    {
        public MaskCalculatorVM VM { get; }
        private readonly WatershedIntegrator waterShedIntegrator;
        /// <summary>
        /// Background runner for calculatePreviewMask. Repeated triggers go through it, and Stop
        /// waits for it in Clear.
        /// </summary>
        private readonly MultipleTriggerExecuteLast previewMaskCalculator;

        /// <summary>
        /// Full image set by SetImage. CalculateMask and the auto-threshold paths need it.
        /// </summary>
        private RgbImage? inputImageReference = null;
        /// <summary>
        /// Optional exclusion mask in full-image coordinates. It is transformed into viewer
        /// coordinates for previews.
        /// </summary>
        private ImageMask? exclusionMaskOrNullReference = null;
        public CreateMaskIntegrator(FindParticlesConfiguration aConfiguration)
        {
            this.waterShedIntegrator = new WatershedIntegrator(aConfiguration.WatershedSetting);
            // The threshold view model starts at 127. The auto-threshold command is bound to the
            // parameterless calculateAutoThreshold.
            this.VM = new MaskCalculatorVM(new ThresholdCalculatorSettings(127, true),this.waterShedIntegrator.VM, new ActionCommand(() => this.calculateAutoThreshold()));
            this.VM.OnSettingsChanged += triggerPreviewMaskCalculation;
            this.VM.ThresholdSettingsVM.OnSettingsChanged += triggerPreviewMaskCalculation;
            this.previewMaskCalculator = new MultipleTriggerExecuteLast(calculatePreviewMask, true);
            // Mirrors the preview worker's running state into IsBusy. It asks commands to re-query
            // CanExecute so the UI updates while a preview runs.
            this.previewMaskCalculator.OnIsRunningChangedMainThread += (bool isRunning) =>
            {
                this.VM.IsBusy = isRunning;
                ActionCommand<ParameterlessActionCommandClass>.RaiseInvalidateRequerySuggestedFromThread();
            };

            this.waterShedIntegrator.OnPreviewMaskSettingsChanged += this.triggerPreviewMaskCalculation;
        }

        // maximum number of 4096 x 4096 image = 16777216
        private static readonly long maxNumberOfPixelForAutoThresholdCalculation = 16000000;
        /// <summary>
        /// Full-resolution mask for the current image, using the selected algorithm. It throws if
        /// SetImage was not called or Clear ran since. Watershed honours the cancellation token,
        /// while the threshold path does not.
        /// </summary>
        public ImageMask? CalculateMask(CancellationToken ct)
        {
            // 0 marks threshold and 1 marks watershed. The value is passed on to the
            // border-structure removal.
            int algorithmType = 0;
            if (inputImageReference == null)
            {
                throw new Exception("inputImageReference is null");
            }

            ImageMask mask;
            if(this.VM.SelectedAlgorithm == MaskCalculatorAlgorithm.Threshold)
            {
                mask = ThresholdCalculator.CreateMask(inputImageReference, exclusionMaskOrNullReference, this.VM.ThresholdSettingsVM.GetThreshold(), this.VM.BrightParticles);
            }
            else
            {
                algorithmType = 1;

                WatershedSettings settings = this.VM.WaterShedSettingsVM.GetSettings();

                // Watershed receives the inverse of BrightParticles and the raw exclusion Mat,
                // which may be null.
                mask = new ImageMask(WatershedCalculator.CalculateMask(inputImageReference.RgbMat, exclusionMaskOrNullReference?.Value, settings, ct, !VM.BrightParticles));
            }

            // Border structures are removed only when an exclusion mask exists. Without one, the
            // flag has no effect here.
            if(this.VM.RemoveStructuresTouchingTheBorder && exclusionMaskOrNullReference != null)
            {
                MaskToParticleListAlgorithm.RemoveAllStructuresTouchingTheBorder(mask.Value, exclusionMaskOrNullReference.Value, algorithmType);
            }
            return mask;
        }

        /// <summary>
        /// Stores the image and exclusion mask, optionally auto-tunes threshold settings, then
        /// starts a preview. A null image throws before any state changes.
        /// </summary>
        public void SetImage(RgbImage aImage, ImageMask? aExclusionMaskOrNull, bool calculateAutoSettings = true)
        {
            this.inputImageReference = aImage ?? throw new ArgumentNullException(nameof(aImage));
            this.exclusionMaskOrNullReference = aExclusionMaskOrNull;

            if (calculateAutoSettings)
            {
                // Auto settings run on a size-capped copy of the image, so very large images stay
                // within maxNumberOfPixelForAutoThresholdCalculation.
                ProgressHelper.ShowRunTask("Calculate Threshold", 
                    () => executeActionOnImageWithReducedSize(this.inputImageReference, this.exclusionMaskOrNullReference, this.calculateAutoSettings));
            }

            // The auto-setting setters are silent and raise no OnSettingsChanged, so the preview
            // is triggered explicitly here.
            this.triggerPreviewMaskCalculation();
        }

        private RgbImage? rgbImageRegion;
        private Transformation? rgbImageRegionTransformation;
        public event Action<ImageMask, Transformation>? OnImageRegionMaskChanged;
        /// <summary>
        /// The clone lets the caller keep and dispose its own image. The previous clone is released
        /// first, and the new region is previewed.
        /// </summary>
        public void UpdateImageVisibleInViewer(RgbImage rgbImage, Transformation aTransformation)
        {
            rgbImageRegion?.Dispose();
            rgbImageRegion = rgbImage.Clone();
            rgbImageRegionTransformation = aTransformation;
            this.triggerPreviewMaskCalculation();
        }

        public void Clear()
        {
            // The worker must be stopped before the region is disposed, because
            // calculatePreviewMask clones rgbImageRegion.
            ProgressHelper.ShowCatchOCE("Wait for calculation finished", _ => previewMaskCalculator.Stop());
            waterShedIntegrator.Clear();
            this.inputImageReference = null;
            this.exclusionMaskOrNullReference = null;
            rgbImageRegion?.Dispose();
            rgbImageRegion = null;
        }

        /// <summary>
        /// Derives the threshold and bright/dark choice from the image. It pushes the threshold to
        /// both the threshold and watershed settings. All setters used here avoid raising settings
        /// events.
        /// </summary>
        private void calculateAutoSettings(RgbImage src, ImageMask? exclusionMaskOrNull)
        {
            ThresholdCalculatorSettings settings = ThresholdCalculator.CalculateSettingsForThresholdCalculator(src, exclusionMaskOrNull);
            VM.SetBrightParticles(settings.MaskOnBright);
            VM.ThresholdSettingsVM.SetThreshold(settings.ThresholdValue);
            waterShedIntegrator.SetAutoThresholdValue(settings.ThresholdValue);
        }

        /// <summary>
        /// Handler for CalculateAutoThresholdCommand. It does nothing without an image. Unlike
        /// calculateAutoSettings, it keeps the current bright/dark choice and only recomputes the
        /// threshold.
        /// </summary>
        private void calculateAutoThreshold()
        {
            if(inputImageReference == null)
            {
                return;
            }
            ProgressHelper.ShowRunTask("Calculate Threshold",
                    () => executeActionOnImageWithReducedSize(this.inputImageReference, this.exclusionMaskOrNullReference, calculateAutoThreshold));

            this.triggerPreviewMaskCalculation();
        }

        /// <summary>
        /// A scratch mask built from src is filled by the auto-threshold routine and disposed at
        /// the end. Only the returned threshold is kept.
        /// </summary>
        private void calculateAutoThreshold(RgbImage src, ImageMask? exclusionMaskOrNull)
        {
            using ImageMask mask = new ImageMask(src);

            bool brightParticles = VM.BrightParticles;
            double threhold = ThresholdCalculator.CreateMaskWithAutoThreshold(src, exclusionMaskOrNull, mask, brightParticles);
            this.VM.ThresholdSettingsVM.SetThreshold(threhold);
        }

        private void triggerPreviewMaskCalculation()
        {
            this.previewMaskCalculator.Trigger();
        }

        /// <summary>
        /// Runs on the preview worker. It does nothing until a viewer region exists, and it needs a
        /// transformation set alongside it.
        /// </summary>
        private async Task calculatePreviewMask(CancellationToken ct)
        {
            if (this.rgbImageRegion == null)
            {
                return;
            }
            if (rgbImageRegionTransformation == null)
            {
                throw new Exception("rgbImageRegionTransformation is null");
            }

            // The transformation reference and a region clone are captured, so
            // UpdateImageVisibleInViewer can replace or dispose the fields mid-calculation. The
            // mask is disposed right after the event, so handlers must copy it if they keep it.
            Transformation t = rgbImageRegionTransformation;
            using RgbImage image = this.rgbImageRegion.Clone();
            using ImageMask? maskOrNull = await this.calculateMaskAsyncOrNull(image, t, ct);
            if (maskOrNull != null)
            {
                this.OnImageRegionMaskChanged?.Invoke(maskOrNull, t);
            }
        }

        /// <summary>
        /// Computes the region mask on a thread-pool task. It returns null when the watershed path
        /// is cancelled, and the caller then skips the event.
        /// </summary>
        private async Task<ImageMask?> calculateMaskAsyncOrNull(RgbImage image, Transformation transformation, CancellationToken ct)
        {
            return await Task.Run(() =>
            {
                try
                {
                    ImageMask? maskverExciled = null;
                    if (this.exclusionMaskOrNullReference != null)
                    {
                        // The exclusion mask is warped into the region's coordinate frame and
                        // pixel size, so it lines up with the cropped image.
                        maskverExciled = getTransformedMask(transformation, this.exclusionMaskOrNullReference, new ImageSize(image.RgbMat.Size()));
                    }
                    try
                    {
                        if (this.VM.SelectedAlgorithm == MaskCalculatorAlgorithm.Threshold)
                        {
                            return ThresholdCalculator.CreateMask(image, maskverExciled, VM.ThresholdSettingsVM.GetThreshold(), this.VM.BrightParticles);
                        }

                        // The watershed preview gets the token, so a newer trigger can cancel it.
                        // The threshold branch runs to completion.
                        return waterShedIntegrator.CalculatePreviewMask(image, maskverExciled, this.VM.BrightParticles, ct);
                    }
                    finally
                    {
                        // The transformed exclusion mask is disposed on return and on
                        // cancellation.
                        if (maskverExciled != null)
                        {
                            maskverExciled.Dispose();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
            }, ct);
        }

        /// <summary>
        /// Execute action with reduced image size if number of pixels is bigger then 16 mio
        /// </summary>
        private static void executeActionOnImageWithReducedSize(RgbImage image, ImageMask? maskOrNull, Action<RgbImage, ImageMask?> aAction)
        {
            if (image.GetNumberOfPixel() <= maxNumberOfPixelForAutoThresholdCalculation)
            {
                aAction(image, maskOrNull);
            }
            else
            {
                // Scales both sides by the square root of the pixel ratio, so the area lands near
                // the cap. For example, 64,000,000 pixels give a ratio of 4 and a factor of 2. The
                // width and height halve, leaving 16,000,000 pixels.
                double reductionFactor = image.GetNumberOfPixel() / maxNumberOfPixelForAutoThresholdCalculation;
                reductionFactor = Math.Sqrt(reductionFactor);
                using OpenCvSharp.Mat tempImage = new OpenCvSharp.Mat();
                using OpenCvSharp.Mat tempExclusionmask = new OpenCvSharp.Mat();
                OpenCvSharp.Size newSize = new OpenCvSharp.Size(image.RgbMat.Width / reductionFactor, image.RgbMat.Height / reductionFactor);
                OpenCvSharp.Cv2.Resize(image.RgbMat, tempImage, newSize, 0, 0, OpenCvSharp.InterpolationFlags.Linear);

                ImageMask? maskReducedSizeOrNull = null;
                if(maskOrNull != null)
                {
                    // The exclusion mask is resized to the same size, so it stays aligned with the
                    // reduced image.
                    OpenCvSharp.Cv2.Resize(maskOrNull.Value, tempExclusionmask, newSize, 0, 0, OpenCvSharp.InterpolationFlags.Linear);
                    maskReducedSizeOrNull = new ImageMask(tempExclusionmask);
                }

                aAction(new RgbImage(tempImage), maskReducedSizeOrNull);
            }
        }

        /// <summary>
        /// Nearest-neighbour interpolation keeps existing mask values instead of blending them.
        /// Pixels outside the source are filled with white.
        /// </summary>
        private static ImageMask getTransformedMask(Transformation t, ImageMask mask, ImageSize displaySize)
        {
            return new ImageMask(Transformator.TransformImage(mask.Value, t.TransformationMatrix, displaySize, OpenCvSharp.Scalar.White, OpenCvSharp.InterpolationFlags.Nearest));
        }
    }

    /// <summary>
    /// View model for the mask settings. Algorithm and bright/dark changes raise OnSettingsChanged,
    /// which drives the preview.
    /// </summary>
    public class MaskCalculatorVM: VMBase
    {
        public event Action? OnSettingsChanged;

        private MaskCalculatorAlgorithm selectedAlgorithm;
        public MaskCalculatorAlgorithm SelectedAlgorithm
        {
            get => selectedAlgorithm;
            set
            {
                // Raises OnSettingsChanged only on a real change, so re-selecting the same
                // algorithm does not restart the preview.
                if (selectedAlgorithm != value)
                {
                    selectedAlgorithm = value;
                    this.PropChanged(nameof(SelectedAlgorithm));
                    this.OnSettingsChanged?.Invoke();
                }
            }
        }

        public ThresholdSettingsVM ThresholdSettingsVM { get; }
        public WatershedSettingsVM WaterShedSettingsVM { get; }
        private bool removeStructuresTouchingTheBorder = true;

        private bool brightParticles;
        public System.Windows.Input.ICommand CalculateAutoThresholdCommand { get; }

        public MaskCalculatorVM(ThresholdCalculatorSettings aThresholdCalculatorSettings, WatershedSettingsVM aWaterShedSettingsVM, System.Windows.Input.ICommand aCalculateAutoThresholdCommand)
        {
            this.ThresholdSettingsVM = new ThresholdSettingsVM(aThresholdCalculatorSettings.ThresholdValue);
            this.WaterShedSettingsVM = aWaterShedSettingsVM;
            this.CalculateAutoThresholdCommand = aCalculateAutoThresholdCommand;
        }

        /// <summary>
        /// Changing this raises no OnSettingsChanged. The preview does not use it, and only
        /// CalculateMask reads it.
        /// </summary>
        public bool RemoveStructuresTouchingTheBorder
        {
            get => removeStructuresTouchingTheBorder;
            set
            {
                if(removeStructuresTouchingTheBorder != value)
                {
                    removeStructuresTouchingTheBorder = value;
                    PropChanged(nameof(RemoveStructuresTouchingTheBorder));
                }
            }
        }

        public bool BrightParticles
        {
            get => brightParticles;
            // Unlike the other setters, this one raises OnSettingsChanged even when the value is
            // unchanged.
            set
            {
                brightParticles = value;
                this.PropChanged(nameof(BrightParticles));
                this.OnSettingsChanged?.Invoke();
            }
        }

        /// <summary>
        /// Updates the value for bindings without raising OnSettingsChanged. Auto settings use it
        /// so they do not start a preview themselves.
        /// </summary>
        public void SetBrightParticles(bool aBrightParticles)
        {
            this.brightParticles = aBrightParticles;
            this.Changed(nameof(BrightParticles));
        }

        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set
            {
                if(isBusy != value)
                {
                    isBusy = value;
                    PropChanged(nameof(IsBusy));
                }
            }
        }
    }

    /// <summary>
    /// Wraps the manual threshold parameter and forwards user edits of it as OnSettingsChanged.
    /// </summary>
    public class ThresholdSettingsVM: VMBase
    {
        public event Action? OnSettingsChanged;
        public DoubleParameter ManualThreshold { get; }
        public ThresholdSettingsVM(double threshold)
        {
            // Limited to 0–255 and shown with two decimals.
            this.ManualThreshold = new DoubleParameter("Mask Threshold", 0, 255, 0)
            {
                StringFormat = "F2",
            };

            // The initial value is set silently and before the handler is attached, so
            // construction raises no settings event.
            SetThreshold(threshold);

            ManualThreshold.OnParameterChanged += () =>
            {
                OnSettingsChanged?.Invoke();
            };
        }

        public double GetThreshold()
        {
            return ManualThreshold.Value;
        }

        /// <summary>
        /// Sets the threshold without raising OnParameterChanged. Callers that need a preview must
        /// trigger it themselves.
        /// </summary>
        public void SetThreshold(double aThreshold)
        {
            ManualThreshold.ValueSilent = aThreshold;
        }
    }
}
