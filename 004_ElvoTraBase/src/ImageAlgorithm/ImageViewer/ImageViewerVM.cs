/*
 * Keeps the zoom and pan state of an image viewer and the view-models bound to it. ImageZoomer
 * stores the display size, the full extent (MaximumROI) and the shown region (DisplayedROI). It
 * resizes the shown region when the display changes, zooms about the cursor on mouse wheel, pans
 * on middle-button drag and resets on right click. Every zoom or pan result is clamped by
 * ImageZoomerHelper.FitToExtent. ImageViewerVM exposes the displayed ROI, the crosshair and the
 * image list, and raises HasImage whenever images are added, removed or get a new bitmap.
 * ROIHelper builds a bounding box from points.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ElvoTra.Base.ImageAlgorithm.ImageStitching;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    internal class ImageZoomer
    {
        /// <summary>
        /// Last middle-button position seen. It is null whenever the button is up, so a drag only
        /// starts panning from its second event.
        /// </summary>
        private PixelIndex panMousePosition = null;

        public ROI DisplayedROI { get; private set; }

        public DisplaySizePixel DisplaySize { get; private set; }

        public ROI MaximumROI { get; private set; }

        public ImageZoomer() { }

        /// <summary>
        /// Does nothing until both the extent and the display size are known.
        /// </summary>
        public void ZoomToExtents()
        {
            if (MaximumROI != null && DisplaySize != null)
            {
                DisplayedROI = ImageZoomerHelper.ZoomToExtents(MaximumROI, DisplaySize);
            }
        }

        /// <summary>
        /// Fits the given ROI, not the extent, to the display aspect, but still requires MaximumROI
        /// to be set.
        /// </summary>
        internal void ZoomByROI(ROI aROI)
        {
            if (MaximumROI != null && DisplaySize != null)
            {
                DisplayedROI = ImageZoomerHelper.ZoomToExtents(aROI, DisplaySize);
            }
        }

        /// <summary>
        /// Does not touch DisplayedROI. Call ZoomToExtents to actually show a new extent.
        /// </summary>
        public void UpdateMaximumROI(ROI aMaximumROI)
        {
            MaximumROI = aMaximumROI;
        }

        /// <summary>
        /// The new size is stored first, so ZoomToExtents below already uses it. Afterwards the
        /// displayed ROI is scaled by the size ratio around its centre, which keeps real units per
        /// display pixel constant. Example: ROI (0,0,100,50), display 200x100 changed to 400x100
        /// gives ratios 2 and 1, width 200 and Left 0 + (100 - 200) / 2 = -50. The view grows
        /// equally on both sides.
        /// </summary>
        public void UpdateDisplaySize(DisplaySizePixel aNewDisplaySize)
        {
            var oldDisplaySize = DisplaySize;

            DisplaySize = aNewDisplaySize;

            if (MaximumROI == null)
            {
                return;
            }

            // On the first size, or with nothing shown yet, there is no old scale to keep, so the
            // whole extent is fitted.
            if (DisplayedROI == null || oldDisplaySize == null)
            {
                ZoomToExtents();
                return;
            }

            //DisplayedROI is correctly aspect corrected, change its size with the scale 
            double width = DisplayedROI.Width;
            double height = DisplayedROI.Height;

            //Ratio between zooms
            double zoomRatioCorrectedX = (double)DisplaySize.Width / oldDisplaySize.Width;
            double zoomRatioCorrectedY = (double)DisplaySize.Height / oldDisplaySize.Height;

            //Calculate new size
            double newWidth = width * zoomRatioCorrectedX;
            double newHeight = height * zoomRatioCorrectedY;

            double newXPos = DisplayedROI.Left + (width - newWidth) / 2d;
            double newYPos = DisplayedROI.Top + (height - newHeight) / 2d;

            DisplayedROI = new ROI(newXPos, newYPos, newWidth, newHeight);
        }

        /// <summary>
        /// A right press resets the zoom and consumes the event. Otherwise a zoom is applied first
        /// and the pan then works on the zoomed ROI. A null pan result falls back to the zoom
        /// result. When both are null, DisplayedROI is left unchanged.
        /// </summary>
        public void HandleMouseEvents(MouseAndKeyEvents aEvents)
        {
            if (aEvents.MouseEvents.RightWasPressed)
            {
                aEvents.Handled = true;
                ZoomToExtents();
                return;
            }

            if (DisplayedROI != null && MaximumROI != null && DisplaySize != null)
            {
                ROI zoomedROI = handleZoomMouseEvents(DisplayedROI, DisplaySize, aEvents);

                ROI zoomedAndMovedROI = handlePanMouseEvents(zoomedROI ?? DisplayedROI, DisplaySize, aEvents) ?? zoomedROI;

                if (zoomedAndMovedROI != null)
                {
                    // Clamps the result so the view cannot leave the extent.
                    zoomedAndMovedROI = ImageZoomerHelper.FitToExtent(zoomedAndMovedROI, MaximumROI, DisplaySize);
                    DisplayedROI = zoomedAndMovedROI;
                }
            }
        }

        /// <summary>
        /// Returns null when the wheel did not turn. The event is marked handled even when no mouse
        /// position comes with it.
        /// </summary>
        private ROI handleZoomMouseEvents(ROI aROI, DisplaySizePixel aDisplaySize, MouseAndKeyEvents aEvents)
        {
            double zoomFactor = ImageZoomerHelper.GetZoomFactorFromMouseEvents(aEvents);

            if (zoomFactor == 0d)
            {
                return null;
            }

            aEvents.Handled = true;

            var mousePos = aEvents.MouseEvents.Position;
            if (mousePos == null)
            {
                return null;
            }

            var infosToCalculate = new ROIAndDisplaySize(aROI, aDisplaySize);

            // The cursor is converted to real coordinates so that this point stays under the
            // cursor while zooming.
            var roiZoomPosInImage = RealToPixelTransformer.DisplayPixelToRealPosition(mousePos, infosToCalculate);
            return ImageZoomerHelper.ZoomInOrOut(zoomFactor, aROI, roiZoomPosInImage);
        }

        /// <summary>
        /// panMousePosition is replaced on every event, so releasing the middle button ends the
        /// drag.
        /// </summary>
        private ROI handlePanMouseEvents(ROI aROI, DisplaySizePixel aDisplaySize, MouseAndKeyEvents aEvents)
        {
            var lastPanMouse = panMousePosition;
            panMousePosition = ImageZoomerHelper.GetPanMousePosition(aEvents);
            if (lastPanMouse == null || panMousePosition == null)
            {
                return null;
            }

            aEvents.Handled = true;
            // The delta is last minus current: dragging the mouse right moves the ROI left, so the
            // image follows the cursor.
            int deltaX = lastPanMouse.X - panMousePosition.X;
            int deltaY = lastPanMouse.Y - panMousePosition.Y;

            var infosToCalculate = new ROIAndDisplaySize(aROI, aDisplaySize);

            // Both axes use the width-based factor. This matches the Y scale only while the ROI
            // has the display's aspect.
            double deltaXInRealCoordinates = RealToPixelTransformer.DisplayDistanceToRealDistance(deltaX, infosToCalculate);
            double deltaYInRealCoordinates = RealToPixelTransformer.DisplayDistanceToRealDistance(deltaY, infosToCalculate);

            return ImageZoomerHelper.Pan(deltaXInRealCoordinates, deltaYInRealCoordinates, aROI);
        }
    }

    public class ImageViewerVM : VMBase
    {
        private ROI displayedRoi;
        private PixelIndex crossHairPixelPosition = null;
        private bool crossHairListenActive;

        /// <summary>
        /// Delegates filled in by the owner of this view-model. ImageViewerView invokes them with
        /// the visible size and with user input.
        /// </summary>
        public Action<DisplaySizePixel> SetDisplaySizeFromView = null;

        public Action<MouseAndKeyEvents> SetMouseAndKeyboardEventsFromView = null;

        public ObservableCollection<ImageVM> ImageVMs { get; } = new ObservableCollection<ImageVM>();

        public ImageViewerVM() : base()
        {
            registerImageChanged();
        }

        /// <summary>
        /// Subscribes each added ImageVM to refresh HasImage when its bitmap changes, and
        /// unsubscribes removed ones when the event carries old items. HasImage is raised after
        /// every collection change.
        /// </summary>
        private void registerImageChanged()
        {
            // A single delegate instance is kept so that -= removes exactly the handler that +=
            // added.
            Action aChangedAction = () =>
            {
                Changed(nameof(HasImage));
            };

            ImageVMs.CollectionChanged += (object s, NotifyCollectionChangedEventArgs e) =>
            {
                if ((e.Action == NotifyCollectionChangedAction.Remove
                    || e.Action == NotifyCollectionChangedAction.Replace
                    || e.Action == NotifyCollectionChangedAction.Reset)
                    && e.OldItems != null)
                {
                    foreach (ImageVM iVM in e.OldItems)
                    {
                        iVM.OnImageChanged -= aChangedAction;
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (ImageVM iVM in e.NewItems)
                    {
                        iVM.OnImageChanged += aChangedAction;
                    }
                }

                Changed(nameof(HasImage));
            };
        }

        public ActionCommand ZoomToExtentsCommand { get; set;  }
        public ActionCommand ZoomToImageCommand { get; set; }

        public ROI DisplayedROI
        {
            get => displayedRoi;

            set
            {
                // A value-equal ROI is ignored, so no change notification fires for it. The
                // reference check below handles transitions to and from null.
                if (value != null && DisplayedROI != null && value.Equals(DisplayedROI))
                {
                    return;
                }

                if (displayedRoi != value)
                {
                    displayedRoi = value;
                    PropChanged(nameof(DisplayedROI));
                }
            }
        }

        public PixelIndex CrossHairPixelPosition
        {
            get => crossHairPixelPosition;
            set
            {
                if (crossHairPixelPosition != value)
                {
                    crossHairPixelPosition = value;
                    PropChanged(nameof(CrossHairPixelPosition));
                }
            }
        }

        public bool CrossHairListenActive
        {
            get => crossHairListenActive;
            set
            {
                if(crossHairListenActive != value)
                {
                    crossHairListenActive = value;
                    PropChanged(nameof(CrossHairListenActive));
                }
            }
        }

        /// <summary>
        /// True once any entry holds a bitmap. An empty list gives false.
        /// </summary>
        public bool HasImage { get => ImageVMs.Any((x => x.Image != null)); }
    }

    public class ImageVM : VMBase
    {
        public readonly IImageProvider ImageProvider;
        private WriteableBitmap image;

        public ImageVM(IImageProvider aImageProvider) : base()
        {
            ImageProvider = aImageProvider;
        }

        /// <summary>
        /// Raised after PropChanged, and only when the bitmap reference actually changes.
        /// </summary>
        public event Action OnImageChanged;

        public WriteableBitmap Image
        {
            get => image;

            set
            {
                if (image != value)
                {
                    image = value;
                    PropChanged(nameof(Image));
                    OnImageChanged?.Invoke();
                }
            }
        }
    }

    public static class ImageZoomerHelper
    {
        /// <summary>
        /// The extent is first widened to the display aspect. Then each axis is clamped on its own:
        /// the ROI is pushed right or down past the start, then back if it overruns the end. A ROI
        /// larger than the extent is shrunk to it. Example with extent 0..100: Left 80 and width 40
        /// becomes Left 60. Width 150 becomes Left 0 and width 100.
        /// </summary>
        public static ROI FitToExtent(ROI aROI, ROI aMaximumROI, DisplaySizePixel aDisplaySizePixel)
        {
            var maximumROIInDisplayCoordinates = ZoomToExtents(aMaximumROI, aDisplaySizePixel);
            double xComponentMaxROI = maximumROIInDisplayCoordinates.Left;
            double yComponentMaxROI = maximumROIInDisplayCoordinates.Top;

            double newDisplayedXComponent = aROI.Left;
            double newDisplayedYComponent = aROI.Top;
            double newDisplayWidth = aROI.Width;
            double newDisplayHeight = aROI.Height;

            if (newDisplayedXComponent < xComponentMaxROI)
            {
                newDisplayedXComponent = xComponentMaxROI;
            }

            if (newDisplayedXComponent + newDisplayWidth > maximumROIInDisplayCoordinates.Right)
            {
                newDisplayedXComponent = maximumROIInDisplayCoordinates.Right - newDisplayWidth;
                if (newDisplayWidth > maximumROIInDisplayCoordinates.Width)
                {
                    newDisplayWidth = maximumROIInDisplayCoordinates.Width;
                    newDisplayedXComponent = maximumROIInDisplayCoordinates.Left;
                }
            }

            if (newDisplayedYComponent < yComponentMaxROI)
            {
                newDisplayedYComponent = yComponentMaxROI;
            }

            if (newDisplayedYComponent + newDisplayHeight > maximumROIInDisplayCoordinates.Bottom)
            {
                newDisplayedYComponent = maximumROIInDisplayCoordinates.Bottom - newDisplayHeight;
                if (newDisplayHeight > maximumROIInDisplayCoordinates.Height)
                {
                    newDisplayHeight = maximumROIInDisplayCoordinates.Height;
                    newDisplayedYComponent = maximumROIInDisplayCoordinates.Top;
                }
            }

            var newROI = new ROI(newDisplayedXComponent, newDisplayedYComponent, newDisplayWidth, newDisplayHeight);
            return newROI;
        }

        public static ROI Pan(double aDeltaX, double aDeltaY, ROI aROI)
        {
            return new ROI(aROI.Left + aDeltaX, aROI.Top + aDeltaY, aROI.Width, aROI.Height);
        }

        /// <summary>
        /// Returns a position only while the middle button is down. The null result otherwise is
        /// what ends a pan.
        /// </summary>
        public static PixelIndex GetPanMousePosition(MouseAndKeyEvents aEvents)
        {
            if (aEvents.MouseEvents.MiddleIsDown)
            {
                return aEvents.MouseEvents.Position;
            }
            return null;
        }

        /// <summary>
        /// Scales each edge's offset from the zoom point, so that point keeps its relative place.
        /// Example: Left 0, width 100, point 50, factor 0.8 gives (0 - 50) * 0.8 + 50 = 10 and
        /// width 80. The span is 10..90, so 50 stays centred.
        /// </summary>
        public static ROI ZoomInOrOut(double aZoomFactor, ROI roi, RealPositionXY aImageZoomPosition)
        {
            double newX = (roi.Left - aImageZoomPosition.X) * aZoomFactor + aImageZoomPosition.X;
            double newY = (roi.Top - aImageZoomPosition.Y) * aZoomFactor + aImageZoomPosition.Y;

            double newWidth = roi.Width * aZoomFactor;
            double newHeight = roi.Height * aZoomFactor;

            return new ROI(newX, newY, newWidth, newHeight);
        }

        /// <summary>
        /// A factor below 1 shrinks the ROI, which zooms in. 0.8 and 1.25 are inverses, so one
        /// notch up and one down restore the size. 0 means no zoom. If both flags are set, zoom out
        /// wins because it is checked last.
        /// </summary>
        public static double GetZoomFactorFromMouseEvents(MouseAndKeyEvents aEvents)
        {
            double zoomFactor = 0d;
            bool isZoomIn = aEvents.MouseEvents.WheelTurnedUp;
            bool isZoomOut = aEvents.MouseEvents.WheelTurnedDown;
            if (isZoomIn)
            {
                zoomFactor = 0.8;
            }

            if (isZoomOut)
            {
                zoomFactor = 1.25;
            }

            return zoomFactor;
        }

        /// <summary>
        /// Grows the image ROI along one axis until its height/width ratio equals the display's,
        /// keeping it centred. Example: image 100 wide and 50 high (0.5) on a 200x200 display (1.0)
        /// gives scale 2, height 100 and Top shifted up by (100 - 50) / 2 = 25.
        /// </summary>
        public static ROI ZoomToExtents(ROI aImageROI, DisplaySizePixel aDisplaySize)
        {
            double aspectImage = aImageROI.Height / aImageROI.Width;
            double aspectROI = (double)aDisplaySize.Height / (double)aDisplaySize.Width;

            if (aspectROI >= aspectImage)//víc vertical
            {
                double scaleFactor = aspectROI / aspectImage;
                return new ROI(aImageROI.Left, aImageROI.Top - (aImageROI.Width * aspectROI - aImageROI.Height) / 2d, aImageROI.Width, aImageROI.Height * scaleFactor);
            }
            else
            {
                double scaleFactor = aspectImage / aspectROI;
                return new ROI(aImageROI.Left - (aImageROI.Height / aspectROI - aImageROI.Width) / 2d, aImageROI.Top, aImageROI.Width * scaleFactor, aImageROI.Height);
            }
        }
    }

    internal static class ROIHelper
    {
        /// <summary>
        /// Bounding box of the points. It returns null for no points, or when all points share one
        /// X or one Y, since width or height would be 0. The sequence is enumerated several times.
        /// </summary>
        internal static ROI GetMaximumROIByPois(IEnumerable<RealPositionXY> aPois)
        {
            if (!aPois.Any())
            {
                return null;
            }

            double xmin = aPois.Min(r => r.X);
            double ymin = aPois.Min(r => r.Y);
            double xmax = aPois.Max(r => r.X);
            double ymax = aPois.Max(r => r.Y);
            var height = ymax - ymin;
            var width = xmax - xmin;
            if (height <= 0 || width <= 0)
            {
                return null;
            }
            return new ROI(xmin, ymin, width, height);
        }
    }
}
