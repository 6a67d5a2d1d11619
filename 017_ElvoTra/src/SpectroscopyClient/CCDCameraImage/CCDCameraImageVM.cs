/*
 * Serves as the view model behind the CCD camera image display, exposing the rendered image,
 * acquisition and display parameters, a spectrum graph and the positions of highlight cursors for
 * binding. Changes to the integration time or binning mode are forwarded as one
 * OnLiveImageParameterChanged event for a subscriber to act on. Zoom and line width changes are
 * folded into the derived LineThickness. The view writes MouseHighlightPosition in sensor pixel
 * coordinates, using SensorNumPixelsX and SensorNumPixelsY to convert, and setting it rewrites the
 * position text and clears both other highlight positions. All setters notify only when the value
 * actually changes.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows;
using ElvoTra.Base.UI.GraphViewer;
using ElvoTra.CCDService.Contracts;
using ElvoTra.CCDService.Contracts.Configuration;
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.CCDCameraImage
{
    public class CCDCameraImageVM : VMBase
    {
        private Point? mouseHighlightPosition;
        private Point? highlightPosition1;
        private Point? highlightPosition2;
        private BitmapSource ccdCameraImageBitmap;
        private string mousePositionText = "Mouse Position";
        private double zoomFactor;
        private bool ccdCameraImageAvailable;
        private string imageCountString;
        private string overSaturatedText;
        private bool isRunning;

        /// <summary>
        /// LineThickness is derived from this raw width and is re-announced whenever this parameter
        /// changes.
        /// </summary>
        public DoubleParameter LineThicknessParam { get; } = new DoubleParameter("LineWidth", 0.01, 10.0, 1.0);

        public DoubleParameter IntegrationTime { get; } = new DoubleParameter("Integration Time [s]", 0, 1000, 0.1);

        public BoolParameter AutoScale { get; } = new BoolParameter("Auto Scale", true);

        public IntParameter TopScaleValue { get; } = new IntParameter("Top Value");

        public IntParameter BottomScaleValue { get; } = new IntParameter("Bottom Value");

        public IntParameter Brightness { get; } = new IntParameter("Brightness", -100, 100, 0);

        public IntParameter Contrast { get; } = new IntParameter("Contrast", -100, 100, 0);

        public ListParameter<CCDModeEntry> BinningMode { get; } = new ListParameter<CCDModeEntry>("Binning Mode");

        public CCDCameraImageAnalyzeVM AnalyzeVM { get; } = new CCDCameraImageAnalyzeVM();

        public CCDCameraImageVM()
        {
            // Both acquisition parameters feed one event; the null-conditional call means nothing
            // happens while no one has subscribed.
            IntegrationTime.OnParameterChanged += () => OnLiveImageParameterChanged?.Invoke();
            BinningMode.OnParameterChanged += () => OnLiveImageParameterChanged?.Invoke();
            LineThicknessParam.OnParameterChanged += () => Changed(nameof(LineThickness));

            GraphViewerVM.XAxisTitle = "Pixel";
            // RamanData is set by a field initializer, which runs before this constructor body, so
            // it already exists here even though it is declared further down; adding it makes its
            // spectrum one of the graph's data series.
            GraphViewerVM.DataSeriesList.Add(RamanData);
        }

        public event Action OnLiveImageParameterChanged;

        public readonly DisplaySpectrum RamanData = new DisplaySpectrum();

        public GraphViewerVM GraphViewerVM { get; } = new GraphViewerVM();

        public ActionCommand CopyImageToClipboardCommand { get; set; }

        public ActionCommand SetXCursorCommand { get; set; }

        public ActionCommand SetYCursorCommand { get; set; }

        /// <summary>
        /// Sensor size in pixels; the view divides by these to map between displayed and sensor
        /// coordinates, so they must hold the real sensor size before clicks or cursor lines give
        /// meaningful positions.
        /// </summary>
        public int SensorNumPixelsX { get; set; }

        public int SensorNumPixelsY { get; set; }

        public string MousePositionText
        {
            get { return mousePositionText; }
            set
            {
                if (mousePositionText != value)
                {
                    mousePositionText = value;
                    PropChanged(nameof(MousePositionText));
                }
            }
        }

        /// <summary>
        /// Shows the highlight position truncated to whole pixels, for example (200.7, 63.4)
        /// becomes "X: 200, Y: 63"; a null position empties the text.
        /// </summary>
        private void updateMousePositionText()
        {
            if (MouseHighlightPosition == null)
            {
                MousePositionText = "";
                return;
            }

            MousePositionText = "X: " + ((int)MouseHighlightPosition.Value.X) + ", Y: " +
                                ((int)MouseHighlightPosition.Value.Y);
        }

        public Point? MouseHighlightPosition
        {
            get { return mouseHighlightPosition; }
            set
            {
                if (mouseHighlightPosition != value)
                {
                    mouseHighlightPosition = value;
                    PropChanged(nameof(MouseHighlightPosition));

                    // Moving the mouse cursor clears both other highlight positions; each clear
                    // that changes a value raises its own notification, and the view redraws its
                    // lines on each of them.
                    updateMousePositionText();

                    HighlightPosition1 = null;
                    HighlightPosition2 = null;
                }
            }
        }

        /// <summary>
        /// Divides the configured width by the zoom factor, e.g. 1.0 at zoom 4 gives 0.25; for a
        /// zoom of zero or almost zero it uses the undivided width instead of dividing by it. It
        /// has no setter, so bindings are refreshed only by the notifications raised from
        /// ZoomFactor and from the parameter's change event.
        /// </summary>
        public double LineThickness
        {
            get
            {
                if (Math.Abs(ZoomFactor) > 1E-30)
                    return LineThicknessParam.Value / ZoomFactor;

                return LineThicknessParam.Value;
            }
        }

        public Point? HighlightPosition1
        {
            get { return highlightPosition1; }
            set
            {
                if (highlightPosition1 != value)
                {
                    highlightPosition1 = value;
                    PropChanged(nameof(HighlightPosition1));
                }
            }
        }

        public Point? HighlightPosition2
        {
            get { return highlightPosition2; }
            set
            {
                if (highlightPosition2 != value)
                {
                    highlightPosition2 = value;
                    PropChanged(nameof(HighlightPosition2));
                }
            }
        }

        public BitmapSource CCDCameraImageBitmap
        {
            get { return ccdCameraImageBitmap; }
            set
            {
                if (ccdCameraImageBitmap != value)
                {
                    ccdCameraImageBitmap = value;
                    PropChanged(nameof(CCDCameraImageBitmap));
                }
            }
        }

        public double ZoomFactor
        {
            get { return zoomFactor; }
            set
            {
                if (zoomFactor != value)
                {
                    zoomFactor = value;
                    PropChanged(nameof(ZoomFactor));
                    // LineThickness depends on the zoom, so its binding has to be told as well.
                    Changed(nameof(LineThickness));
                }
            }
        }

        public bool CCDCameraImageAvailable
        {
            get { return ccdCameraImageAvailable; }
            set
            {
                if (ccdCameraImageAvailable != value)
                {
                    ccdCameraImageAvailable = value;
                    PropChanged(nameof(CCDCameraImageAvailable));
                }
            }
        }

        public string ImageCountString
        {
            get { return imageCountString; }
            set
            {
                if (imageCountString != value)
                {
                    imageCountString = value;
                    PropChanged(nameof(ImageCountString));
                }
            }
        }

        public string OverSaturatedText
        {
            get { return overSaturatedText; }
            set
            {
                if (overSaturatedText != value)
                {
                    overSaturatedText = value;
                    PropChanged(nameof(OverSaturatedText));
                }
            }
        }

        public bool IsRunning
        {
            get { return isRunning; }
            set
            {
                if (isRunning != value)
                {
                    isRunning = value;
                    PropChanged(nameof(IsRunning));
                }
            }
        }
    }
}
