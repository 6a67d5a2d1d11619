/*
 * Keeps the image, exclusion mask, particles and cross hair, and redraws four viewer layers from
 * them whenever the data, the cross hair or the display transformation changes. Each layer is
 * drawn in image pixels and then warped with the display matrix to the display size. The overlays
 * are single-channel masks turned into coloured RGBA. Clicks arrive in image pixels and are
 * converted to microns through the image's coordinate transformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm.MatHelper;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ImageViewer;
using OpenCvSharp;

namespace ElvoTra.ParticleScout.ParticleManager
{
    /// <summary>
    /// Shows the project image with its exclusion mask, the outlines of the shown particles and a cross
    /// hair. A click selects the particle under it and puts the cross hair there; the move command
    /// sends the cross hair position to the stage.
    /// </summary>
    public class ParticleManagerViewer
    {
        /// <summary>
        /// The integrator holds the display transformation and reports clicks and transformation
        /// changes back to this class.
        /// </summary>
        private readonly ViewerIntegrator viewer = new ViewerIntegrator("ParticleManager");
        /// <summary>
        /// Handles returned by viewer.AddLayer; updateLayers uses them to replace each layer's
        /// image.
        /// </summary>
        private readonly int layerImage;
        private readonly int layerExclusionMask;
        private readonly int layerParticles;
        private readonly int layerCrossHair;

        private RgbImageWithCoordinates imageOrNull;
        private ImageMask exclusionMaskOrNull;
        private List<Particle> particles = new List<Particle>();
        private RealPositionMicrons crossHairOrNull;

        public event Action<Particle> OnParticleClicked;
        public event Action<RealPositionMicrons> OnMoveToRealPosition;

        public ParticleManagerViewer()
        {
            layerImage = viewer.AddLayer("Image", 1.0);
            // Half opacity keeps the image visible below the mask.
            layerExclusionMask = viewer.AddLayer("ExclusionMask", 0.5);
            layerParticles = viewer.AddLayer("Particles", 1.0);
            layerCrossHair = viewer.AddLayer("CrossHair", 1.0);
            VM = new ParticleManagerViewerVM(viewer.VM);
            // Enabled only while a sample positioner is available and a cross hair is set. The
            // cross hair is passed in microns.
            VM.MoveToCrossHairCommand = new ActionCommand(() => OnMoveToRealPosition?.Invoke(crossHairOrNull), () => VM.SamplePositionerAvailable && crossHairOrNull != null);
            viewer.OnSelectedPixelChanged += selectedPixelChanged;
            // Every layer is warped with the transformation, so a change redraws all of them.
            viewer.OnTransformationChanged += updateLayers;
        }

        public ParticleManagerViewerVM VM { get; }

        public void UpdateData(RgbImageWithCoordinates aImageOrNull, List<Particle> aParticles, ImageMask aExclusionMaskOrNull)
        {
            imageOrNull = aImageOrNull;
            exclusionMaskOrNull = aExclusionMaskOrNull;
            // A null list becomes an empty one so that updateLayers can enumerate it.
            particles = aParticles ?? new List<Particle>();
            viewer.SetImageSize(imageOrNull == null ? null : new ImageSize(imageOrNull.RgbMat.Size()));
            updateLayers();
        }

        public void SetCrossHairReal(RealPositionMicrons aPosition)
        {
            crossHairOrNull = aPosition;
            updateLayers();
        }

        public Task Clear()
        {
            // With a null image, UpdateData empties all four layers. The returned task is already
            // complete.
            crossHairOrNull = null;
            UpdateData(null, null, null);
            return Task.CompletedTask;
        }

        private void selectedPixelChanged(ImagePoint aImagePoint)
        {
            // Without an image there is no coordinate transformation, so clicks are ignored.
            if (imageOrNull == null)
                return;
            var position = imageOrNull.GetTransformation().ToReal(aImagePoint.X, aImagePoint.Y);
            // The cross hair follows every click, even one that hits no particle; the event fires
            // only on a hit.
            crossHairOrNull = position;
            var particleOrNull = FindParticleByContourHelper.GetParticleOnPositionOrNull(position, particles);
            if (particleOrNull != null)
                OnParticleClicked?.Invoke(particleOrNull);
            updateLayers();
        }

        /// <summary>
        /// The layers are drawn at the full image size and transformed to the display.
        /// </summary>
        private void updateLayers()
        {
            var settings = viewer.GetDisplaySettingsOrNull();
            // Before there is an image or display settings, all four layers are emptied.
            if (imageOrNull == null || settings == null)
            {
                new[] { layerImage, layerExclusionMask, layerParticles, layerCrossHair }.ForEach(x => viewer.UpdateLayer(x, null));
                return;
            }

            var matrix = settings.Transformation.TransformationMatrix;
            // White fills the part of the display outside the image.
            using (var view = Transformator.TransformImage(imageOrNull.RgbMat, matrix, settings.ImageSize, Scalar.White))
                viewer.UpdateLayer(layerImage, view);

            // A single image-sized buffer is used first for the contours and then, after being
            // reset, for the cross hair.
            using (var overlay = new Mat(imageOrNull.RgbMat.Size(), MatType.CV_8UC1, Scalar.All(0)))
            {
                if (exclusionMaskOrNull != null)
                {
                    // The black border keeps the area outside the image at zero alpha; the mask
                    // values become the alpha of a white layer.
                    using (var view = Transformator.TransformImage(exclusionMaskOrNull.Value, matrix, settings.ImageSize, Scalar.Black))
                    using (var rgba = MaskToAlpha.ConvertMaskAsAlphaToRgba(view, Scalar.White))
                        viewer.UpdateLayer(layerExclusionMask, rgba);
                }
                else
                {
                    viewer.UpdateLayer(layerExclusionMask, null);
                }

                var transformation = imageOrNull.GetTransformation();
                // Particles without a contour are skipped; contour points are converted from
                // microns to image pixels.
                var contours = particles.Where(x => x.Contour != null)
                    .Select(x => x.Contour.ContourPoints.Select(p => transformation.ToPixel(p)).Select(p => new Point(p.X, p.Y)).ToArray());
                // Index -1 draws every contour, with value 255 and a thickness of 1.
                Cv2.DrawContours(overlay, contours, -1, Scalar.All(255), 1);
                using (var view = Transformator.TransformImage(overlay, matrix, settings.ImageSize, Scalar.Black))
                using (var rgba = MaskToAlpha.ConvertMaskAsAlphaToRgba(view, new Scalar(255, 0, 0)))
                    viewer.UpdateLayer(layerParticles, rgba);

                // Clearing the buffer keeps the contours out of the cross hair layer.
                overlay.SetTo(Scalar.All(0));
                if (crossHairOrNull != null)
                {
                    var pixel = transformation.ToPixel(crossHairOrNull);
                    // The two lines span the whole image through the cross hair pixel.
                    Cv2.Line(overlay, new Point(pixel.X, 0), new Point(pixel.X, overlay.Rows), Scalar.All(255));
                    Cv2.Line(overlay, new Point(0, pixel.Y), new Point(overlay.Cols, pixel.Y), Scalar.All(255));
                }
                using (var view = Transformator.TransformImage(overlay, matrix, settings.ImageSize, Scalar.Black))
                using (var rgba = MaskToAlpha.ConvertMaskAsAlphaToRgba(view, new Scalar(0, 255, 0)))
                    viewer.UpdateLayer(layerCrossHair, rgba);
            }
        }
    }
}
