/*
 * Connects a view model, a zoomer and a set of image providers into one viewer. The view reports
 * its size and mouse and key input through delegates on the view model; the zoomer keeps the
 * displayed region in display coordinates, and a display transformation converts between these and
 * real coordinates. Each repaint turns the displayed region into three real corners and asks the
 * providers to render images for it. Input the zoomer does not handle is passed on with the mouse
 * position in real coordinates. Zooming to an image rotates the display to that image's axes,
 * while zooming to extents resets it to the pixel transformation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    public class ImageViewer
    {
        public ImageViewerVM VM { get; } = new();

        private readonly ImageZoomer zoomer = new();
        private readonly List<IImageProvider> imageProviders = new();

        private ElvoTraViewPort3D displayTransformation = ElvoTraViewPort3D.CreatePixelTrans();

        public event Action<MouseAndKeyEventsAndReal>? OnUserInput;

        public ImageViewer()
        {
            VM.SetDisplaySizeFromView = displaySizeChanged;
            VM.SetMouseAndKeyboardEventsFromView = onMouseAndKeyboardEvents;

            // Zoom to extents is only enabled when the zoomer knows a maximum region and more than
            // one provider is registered.
            VM.ZoomToExtentsCommand = new ActionCommand(() => ZoomToExtents(), () => (zoomer.MaximumROI != null) && (imageProviders.Count > 1));
            VM.ZoomToImageCommand = new ActionCommand(() => ZoomToFirstImage(), () => imageProviders.Any(x => x is MemoryImageProvider));
        }

        public void ZoomToExtents()
        {
            // The transformation is reset before the extents are recomputed, because the extents
            // are converted into display coordinates with it.
            displayTransformation = ElvoTraViewPort3D.CreatePixelTrans();
            updateMaximumExtentsInZoomer();

            zoomer.ZoomToExtents();
            updateVMImage();
        }

        public void ZoomToFirstImage()
        {
            // Uses the first provider that carries a transformation; without one it falls back to
            // zooming to all extents.
            var first = imageProviders.OfType<IImageProviderWithTrans>().FirstOrDefault();
            if (first != null)
                zoomToImage(first);
            else
                ZoomToExtents();
        }

        public void AddImageProvider(IImageProvider aImageProvider)
        {
            // The view model entry is added before the first render below, because a repaint only
            // reaches providers listed in the view model.
            VM.ImageVMs.Add(new ImageVM(aImageProvider));
            aImageProvider.OnImageChanged += () => onImageChanged(aImageProvider);
            imageProviders.Add(aImageProvider);

            onImageChanged(aImageProvider);
        }

        public void SetCrossHairPosition(RealPositionXY aPosition)
        {
            // Before the view has reported a size and the zoomer has a region, the crosshair is
            // left where it is.
            if (zoomer.DisplayedROI == null || zoomer.DisplaySize == null)
                return;

            var realROI = new ROIAndDisplaySize(zoomer.DisplayedROI, zoomer.DisplaySize);
            // The real position is first turned into display coordinates and then into a pixel of
            // the displayed region.
            var displayPosition = RealToPixelTransformer.RealPositionToDisplayPixel(toDisplayCoordinate(aPosition), realROI);
            VM.CrossHairPixelPosition = new(displayPosition.X, displayPosition.Y);
        }

        public void SetCrossHairListenActive(bool aListenActive)
        {
            VM.CrossHairListenActive = aListenActive;
        }

        private void zoomToImage(IImageProviderWithTrans aImage)
        {
            // The transformation is switched first so that the image's extents and the maximum
            // region are both measured in the new display frame.
            displayTransformation = createDisplayTransformation(aImage);
            var pois = aImage.GetExtents().Select(x => toDisplayCoordinate(x)).ToList();

            var roi = ROIHelper.GetMaximumROIByPois(pois);
            // Without any extents no region can be formed, so the zoom stays unchanged.
            if (roi == null)
                return;

            updateMaximumExtentsInZoomer();

            zoomer.ZoomByROI(roi);
            updateVMImage();
        }

        private void updateMaximumExtentsInZoomer()
        {
            // The maximum region spans the extents of every provider, converted into display
            // coordinates.
            var roi = ROIHelper.GetMaximumROIByPois(imageProviders.SelectMany(ip => ip.GetExtents()).Select(x => toDisplayCoordinate(x)).ToList());
            if (roi != null)
                zoomer.UpdateMaximumROI(roi);
        }

        private static ElvoTraViewPort3D createDisplayTransformation(IImageProviderWithTrans aImage)
        {
            var trans = aImage.GetTrans();

            // A provider without a transformation is shown in the plain pixel transformation.
            return trans == null ? ElvoTraViewPort3D.CreatePixelTrans() : createTransformationFromImage(trans);
        }

        /// <summary>
        /// Builds a transformation that keeps only the image's orientation: the image's x and y
        /// unit steps give two axes, their cross product the third, all normalized to length 1,
        /// with scale 1 and the image's origins. A pixel step of (0.5,0,0) thus becomes the axis
        /// (1,0,0), so distances stay in real units.
        /// </summary>
        private static ElvoTraViewPort3D createTransformationFromImage(ElvoTraViewPort3D aImageTrans)
        {
            var orig = aImageTrans.ModelToWorld(0, 0, 0);

            var p1 = aImageTrans.ModelToWorld(1, 0, 0);
            var p2 = aImageTrans.ModelToWorld(0, 1, 0);

            var v1 = p1 - orig;
            var v2 = p2 - orig;
            var v3 = v1.VectorProduct(v2);

            v1 = v1.UnitVector();
            v2 = v2.UnitVector();
            v3 = v3.UnitVector();

            var rotationMatrix = new ElvoTraMatrix3D(v1.X, v1.Y, v1.Z,
                                                   v2.X, v2.Y, v2.Z,
                                                   v3.X, v3.Y, v3.Z);

            return new ElvoTraViewPort3D(ElvoTraViewPort3D.CreateScaleMatrix(1, 1, 1), rotationMatrix, aImageTrans.ModelOrigin, aImageTrans.WorldOrigin);
        }

        private void onImageChanged(IImageProvider aImageProvider)
        {
            // Extents are refreshed first because a changed image can move the zoomer's maximum
            // region; then only this provider is repainted.
            updateMaximumExtentsInZoomer();
            updateVMImage(aImageProvider);
        }

        private void displaySizeChanged(DisplaySizePixel aSize)
        {
            zoomer.UpdateDisplaySize(aSize);
            updateVMImage();
        }

        private void onMouseAndKeyboardEvents(MouseAndKeyEvents aEvents)
        {
            // The crosshair follows the mouse whenever the view reports a position.
            if (aEvents.MouseEvents.Position != null)
                VM.CrossHairPixelPosition = aEvents.MouseEvents.Position;

            zoomer.HandleMouseEvents(aEvents);

            // Input the zoomer used, such as panning or zooming, causes a repaint; anything else
            // goes to subscribers instead, so no event reaches both.
            if (aEvents.Handled)
                updateVMImage();
            else
                sendOnUserInputEvent(aEvents);
        }

        private void sendOnUserInputEvent(MouseAndKeyEvents aEvents)
        {
            var args = new MouseAndKeyEventsAndReal(calculateMouseRealPos(aEvents), aEvents.MouseEvents, aEvents.KeyEvents);
            OnUserInput?.Invoke(args);
        }

        private RealPositionXY? calculateMouseRealPos(MouseAndKeyEvents aEvents)
        {
            // The real mouse position is null until the display size and region are known, or when
            // the event carries no position.
            if (zoomer.DisplayedROI == null || zoomer.DisplaySize == null)
                return null;

            var roiSize = new ROIAndDisplaySize(zoomer.DisplayedROI, zoomer.DisplaySize);

            var curInd = aEvents.MouseEvents.Position;
            if (curInd == null)
                return null;

            // The pixel is mapped into display coordinates and then into real coordinates.
            var real = RealToPixelTransformer.DisplayPixelToRealPosition(curInd, roiSize);
            return toRealCoordinate(real);
        }

        private void updateVMImage(IImageProvider? aProviderToRepaint = null)
        {
            // Nothing is rendered until both the display size and the displayed region are known.
            if (zoomer.DisplaySize == null || zoomer.DisplayedROI == null)
                return;

            VM.DisplayedROI = zoomer.DisplayedROI;

            foreach (var imageVM in VM.ImageVMs)
            {
                // A null provider means every image is repainted; otherwise only the matching one.
                if (aProviderToRepaint == null || imageVM.ImageProvider == aProviderToRepaint)
                {
                    // Providers receive the region as three corners in real coordinates, which
                    // after a rotated display transformation need not form an axis-aligned
                    // rectangle.
                    var roiWith3Points = new ROI3PointsAndDisplaySize(getZoomerROITransformedToImage(zoomer.DisplayedROI), zoomer.DisplaySize);
                    // The render is awaited synchronously, so each provider's work blocks this
                    // call until it finishes.
                    var mat = imageVM.ImageProvider.CreateImage(roiWith3Points).GetAwaiter().GetResult();

                    // The matrix is disposed once its content has been converted into the bitmap;
                    // the previous bitmap is passed along to the converter.
                    using (mat)
                    {
                        if (mat != null)
                            imageVM.Image = ElvoTra.Base.ImageAlgorithm.MatHelper.ImageConverter.ConvertToWriteableBitmap(imageVM.Image, mat);
                        else
                            imageVM.Image = null;
                    }
                }
            }
        }

        private ROI3Points getZoomerROITransformedToImage(ROI aDisplayedROI)
        {
            // Corners are taken as left-top, left-bottom and right-bottom, the order the drawing
            // provider maps to pixels (0,0), (0,H) and (W,H).
            var lt = new RealPositionXY(aDisplayedROI.Left, aDisplayedROI.Top);
            var lb = new RealPositionXY(aDisplayedROI.Left, aDisplayedROI.Bottom);
            var rb = new RealPositionXY(aDisplayedROI.Right, aDisplayedROI.Bottom);

            lt = toRealCoordinate(lt);
            lb = toRealCoordinate(lb);
            rb = toRealCoordinate(rb);

            return new ROI3Points(lt, lb, rb);
        }

        private RealPositionXY toRealCoordinate(RealPositionXY x)
        {
            // Display coordinates are the model side of the transformation and real coordinates
            // the world side.
            var real = displayTransformation.ModelToWorld(x.X, x.Y, 0);
            return new RealPositionXY(real.X, real.Y);
        }

        private RealPositionXY toDisplayCoordinate(RealPositionXY x)
        {
            var display = displayTransformation.WorldToModel(x.X, x.Y, 0);
            return new RealPositionXY(display.X, display.Y);
        }

    }

    /// <summary>
    /// Extends the raw input events with the mouse position in real coordinates, which is null when
    /// it cannot be computed.
    /// </summary>
    public record MouseAndKeyEventsAndReal : MouseAndKeyEvents
    {
        public MouseAndKeyEventsAndReal(RealPositionXY? mousePosReal, MouseEvents MouseEvents, KeyEvents KeyEvents) : base(MouseEvents, KeyEvents)
        {
            MousePosReal = mousePosReal;
        }

        public RealPositionXY? MousePosReal { get; }
    }
}
