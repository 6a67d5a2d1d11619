/*
 * Shows an RGB image, an optional exclusion mask and a result mask as three layers of one viewer,
 * and re-renders them for the viewer's current zoom and pan. SetImage only stores full-resolution
 * references. When the viewer reports a transformation change, the reference is warped into a
 * display-sized view, adjusted for contrast and brightness, and pushed to the image layer, and
 * OnRGBImageDisplayedChanged is raised. Masks are stored with the transformation they were
 * rendered at, so each redraw warps them from that transformation to the current one. Mask color
 * and opacity come from the view model, and the color is written back to the configuration.
 */
using System;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ImageViewer;

namespace ElvoTra.ParticleScout.FindParticles
{
    /// <summary>
    /// Pairs a rendered view image with the transformation it was produced at. DisplaySize is read
    /// from the image matrix's own size rather than passed in.
    /// </summary>
    internal class ViewerImageWithTransformation
    {
        public ViewerImageWithTransformation(RgbImage aImage, Transformation aTransformation)
        {
            Image = aImage;
            Transformation = aTransformation;
            DisplaySize = new ImageSize(Image.RgbMat.Size());
        }

        public RgbImage Image { get; }
        public Transformation Transformation { get; }
        public ImageSize DisplaySize { get; }
    }

    internal class FindParticlesImageViewer
    {
        /// <summary>
        /// Handles returned by AddLayer in the constructor. Every later UpdateLayer and SetOpacity
        /// call addresses a layer through one of these.
        /// </summary>
        private readonly int layerImage;
        private readonly int layerExclusionMask;
        private readonly int layerMask;

        private readonly ViewerIntegrator imageViewerModel;

        private readonly FindParticlesConfiguration configuration;

        /// <summary>
        /// Full-resolution sources set by SetImage. The view images are re-derived from these on
        /// each transformation change. They are held by reference, so the caller's objects must
        /// stay alive.
        /// </summary>
        private RgbImage rgbImageReference;
        private ImageMask exclusionMaskReferenceOrNull = null;

        /// <summary>
        /// Display-sized images warped from the references, together with the transformation they
        /// match. They are owned here and disposed before each replacement.
        /// </summary>
        private RgbImage rgbImageView = null;
        private OpenCvSharp.Mat exclusionMaskViewOrNull = null;
        private Transformation rgbImageViewTransformation = null;

        /// <summary>
        /// Mask already rendered at maskImageTransformation, which may differ from the viewer's
        /// current transformation. updateMaskImageForView bridges that difference on each redraw.
        /// </summary>
        private ImageMask maskImageView = null;
        private Transformation maskImageTransformation = null;


        public FindParticlesImageViewerVM VM { get; }

        public event Action<ViewerImageWithTransformation> OnRGBImageDisplayedChanged;

        public FindParticlesImageViewer(FindParticlesConfiguration aConfiguration)
        {
            this.imageViewerModel = new ViewerIntegrator("Finder");
            this.layerImage = this.imageViewerModel.AddLayer("Image", 1.0);
            this.layerExclusionMask = this.imageViewerModel.AddLayer("ExclusionMask", 1.0);
            // The mask layer starts at 0.7 opacity, matching the SetOpacity(0.7) below, so the
            // slider and the layer agree from the start.
            this.layerMask = this.imageViewerModel.AddLayer("Mask", 0.7);
            ImageSettingsVM imageSettingsVM = new ImageSettingsVM();
            imageSettingsVM.OnSettingsChanged += this.imageSettingsChanged;

            this.VM = new FindParticlesImageViewerVM(this.imageViewerModel.VM, imageSettingsVM);
            this.VM.MaskSettingsVM.MaskColor = aConfiguration.ViewerMaskColor;
            this.VM.MaskSettingsVM.OnMaskSettingsChanged += this.maskSettingsChanged;
            // SetOpacity updates the view-model value without raising OnOpacityChanged, so
            // onOpacityChanged does not run here.
            this.VM.SetOpacity(0.7);
            this.VM.OnOpacityChanged += this.onOpacityChanged;

            this.imageViewerModel.OnTransformationChanged += this.transformationChanged;

            this.configuration = aConfiguration;
        }

        private void onOpacityChanged()
        {
            this.imageViewerModel.SetOpacity(this.layerMask, this.VM.MaskOpacity);
        }

        /// <summary>
        /// Re-warps the reference on every call. If the viewer has no display settings yet, the
        /// warp is skipped and any earlier view is returned; null is returned only when nothing has
        /// been rendered. The call throws if display settings exist but no image has been set.
        /// </summary>
        public ViewerImageWithTransformation GetViewerImageOrNull()
        {
            this.updateRGBPartImage();

            if (this.rgbImageView == null || this.rgbImageViewTransformation == null)
            {
                return null;
            }

            return new ViewerImageWithTransformation(this.rgbImageView, this.rgbImageViewTransformation);
        }

        /// <summary>
        /// Stores references only and renders nothing. The size given to the viewer is the basis
        /// for the transformations it reports later.
        /// </summary>
        public void SetImage(RgbImage aImage, ImageMask aExclusionMaskOrNull)
        {
            this.rgbImageReference = aImage;
            this.exclusionMaskReferenceOrNull = aExclusionMaskOrNull;
            this.imageViewerModel.SetImageSize(new ImageSize(aImage.RgbMat.Width, aImage.RgbMat.Height));
            this.imageViewerModel.ResetZoom();
        }

        /// <summary>
        /// Empties all three layers, unsets the viewer's image size and disposes the RGB view and
        /// the mask view.
        /// </summary>
        public void ClearImage()
        {
            this.rgbImageReference = null;
            this.imageViewerModel.UpdateLayer(this.layerImage, null);
            this.imageViewerModel.UpdateLayer(this.layerExclusionMask, null);
            this.imageViewerModel.UpdateLayer(this.layerMask, null);
            this.imageViewerModel.SetImageSize(null);

            this.rgbImageView?.Dispose();
            this.rgbImageView = null;
            this.maskImageView?.Dispose();
            this.maskImageView = null;
        }

        /// <summary>
        /// Warps the full-resolution mask once, at the current transformation, and remembers that
        /// transformation. Pixels outside the image are filled with black (zero). The call does
        /// nothing while the viewer has no transformation or display size.
        /// </summary>
        public void SetMask(ImageMask aMask)
        {
            Transformation currentTransformation = this.imageViewerModel.GetTransformationOrNull();
            ImageSize currentDisplaySize = this.imageViewerModel.GetDisplaySizeOrNull();
            if (currentTransformation == null || currentDisplaySize == null)
            {
                return;
            }

            this.maskImageView?.Dispose();
            OpenCvSharp.Mat matView = Transformator.TransformImage(aMask.Value, currentTransformation.TransformationMatrix, currentDisplaySize, OpenCvSharp.Scalar.Black, OpenCvSharp.InterpolationFlags.Linear);
            this.maskImageView = new ImageMask(matView);
            this.maskImageTransformation = currentTransformation;

            this.updateMaskImageForView();
        }

        /// <summary>
        /// Takes a mask that was already rendered at aTransformation, such as one paired in a
        /// ViewerImageWithTransformation. It keeps a clone rather than the caller's object.
        /// </summary>
        public void SetMaskWithTransformation(ImageMask aMask, Transformation aTransformation)
        {
            this.maskImageView?.Dispose();
            this.maskImageView = aMask.Clone();
            this.maskImageTransformation = aTransformation;

            this.updateMaskImageForView();
        }

        /// <summary>
        /// Redraws the mask layer with the new color, then persists that color into the
        /// configuration.
        /// </summary>
        private void maskSettingsChanged()
        {
            this.updateMaskImageForView();
            this.configuration.ViewerMaskColor = this.VM.MaskSettingsVM.MaskColor;
        }

        private void imageSettingsChanged()
        {
            this.setRGBImageForView();
        }

        /// <summary>
        /// The order matters: the view must be re-warped before the contrast and brightness step
        /// reads it. The event fires only once a view and its transformation exist.
        /// </summary>
        private void transformationChanged()
        {
            this.updateRGBPartImage();
            this.setRGBImageForView();
            this.updateMaskImageForView();

            if (this.rgbImageView != null && this.rgbImageViewTransformation != null)
            {
                this.OnRGBImageDisplayedChanged?.Invoke(new ViewerImageWithTransformation(this.rgbImageView, this.rgbImageViewTransformation));
            }
        }

        /// <summary>
        /// The RGB image is filled with white outside the source image. The exclusion mask is
        /// filled with black, then converted to an RGBA image whose alpha comes from the mask and
        /// whose color is white. Only that converted result is kept; the intermediate warp is
        /// disposed by the using block.
        /// </summary>
        private void updateRGBPartImage()
        {
            ImageViewerDisplaySettings displaySettings = this.imageViewerModel.GetDisplaySettingsOrNull();
            if (displaySettings == null)
            {
                return;
            }

            this.rgbImageView?.Dispose();
            if (this.rgbImageReference == null)
            {
                throw new Exception("rgbImageReference is null");
            }

            OpenCvSharp.Mat matView = Transformator.TransformImage(this.rgbImageReference.RgbMat, displaySettings.Transformation.TransformationMatrix, displaySettings.ImageSize, OpenCvSharp.Scalar.White, OpenCvSharp.InterpolationFlags.Linear);
            this.rgbImageView = new RgbImage(matView);
            this.rgbImageViewTransformation = displaySettings.Transformation;

            this.exclusionMaskViewOrNull?.Dispose();
            this.exclusionMaskViewOrNull = null;
            if (this.exclusionMaskReferenceOrNull != null)
            {
                using (OpenCvSharp.Mat view = Transformator.TransformImage(this.exclusionMaskReferenceOrNull.Value, displaySettings.Transformation.TransformationMatrix, displaySettings.ImageSize, OpenCvSharp.Scalar.Black, OpenCvSharp.InterpolationFlags.Linear))
                {
                    this.exclusionMaskViewOrNull = ElvoTra.Base.ImageAlgorithm.MatHelper.MaskToAlpha.ConvertMaskAsAlphaToRgba(view, OpenCvSharp.Scalar.White);
                }
            }
        }

        /// <summary>
        /// Builds a relative matrix from the mask's stored transformation to the current one and
        /// warps the display-sized mask, not the full-resolution one. Zooming in after SetMask
        /// therefore enlarges the already-downsampled mask.
        /// </summary>
        private void updateMaskImageForView()
        {
            if (this.maskImageView == null)
            {
                return;
            }

            Transformation currentTransformation = this.imageViewerModel.GetTransformationOrNull();
            ImageSize currentDisplaySize = this.imageViewerModel.GetDisplaySizeOrNull();
            if (currentTransformation == null || currentDisplaySize == null || this.maskImageTransformation == null)
            {
                return;
            }

            TransformationMatrix transformationMatrix = Transformator.CalculateTransformationMatrixB2C(this.maskImageTransformation, currentTransformation);
            using (OpenCvSharp.Mat displayMask = Transformator.TransformImage(this.maskImageView.Value, transformationMatrix, currentDisplaySize, OpenCvSharp.Scalar.Black, OpenCvSharp.InterpolationFlags.Linear))
            {
                // The color is read from the view model on every redraw, so a color change needs
                // only this method to take effect.
                using (OpenCvSharp.Mat view = ElvoTra.Base.ImageAlgorithm.MatHelper.MaskToAlpha.ConvertMaskAsAlphaToRgba(displayMask, this.VM.MaskSettingsVM.GetMaskColor()))
                {
                    this.imageViewerModel.UpdateLayer(this.layerMask, view);
                }
            }
        }

        /// <summary>
        /// ConvertTo computes each channel as value × Contrast + Brightness, saturated to the
        /// matrix type's range; rtype -1 keeps the type. For example, with 8-bit channels, a value
        /// of 100 at contrast 1.5 and brightness 10 becomes 160, and 200 becomes 310, which is
        /// clipped to 255.
        /// </summary>
        private void setRGBImageForView()
        {
            if (this.rgbImageView != null)
            {
                using (OpenCvSharp.Mat viewSettings = new OpenCvSharp.Mat())
                {
                    this.rgbImageView.RgbMat.ConvertTo(viewSettings, -1, this.VM.ImageSettingsVM.Contrast, this.VM.ImageSettingsVM.Brightness);
                    this.imageViewerModel.UpdateLayer(this.layerImage, viewSettings);
                }
                // Updated together with the image layer. A null exclusion view clears this layer.
                this.imageViewerModel.UpdateLayer(this.layerExclusionMask, this.exclusionMaskViewOrNull);
            }
        }
    }
}
