/*
 * Holds the display state of a spectrum graph viewer, such as axis titles and fonts, legend, mouse
 * mode, zoom flags and spectra, and raises change notifications for a bound view. Zoom actions run
 * through delegates such as ZoomX, AutoZoomY and ZoomYMin that the view assigns; switching an
 * auto-zoom flag back on or setting VisibleYRangeMin calls them. A range mask is mirrored into two
 * SciChart series. MaskSciChart holds the committed mask and is rebuilt by UpdateMask.
 * TempMaskSciChart holds the range being dragged; MaskChangingFromViewer fills it and
 * MaskChangedFromViewer empties it when the range is committed. Export works on a copy made by
 * cloneForExport, which is shown as a preview, saved to a file, copied to the clipboard or written
 * to a temporary PNG.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using ElvoTra.Base.Licensing;
using ElvoTra.Base.Persistence;
using Color = System.Windows.Media.Color;
using DoubleRange = ElvoTra.Base.DoubleRange;
using Brushes = System.Windows.Media.Brushes;

namespace ElvoTra.Base.UI.GraphViewer
{
    public class GraphViewerVM : VMBase
    {
        public ExportGraphOptions ExportGraphOptions = new ExportGraphOptions();
        /// <summary>
        /// Passed to LicenseProvider.ShowNoLicenseInfoIfNotLicensed at the start of export and
        /// copied into each export clone.
        /// </summary>
        public bool ExportLicensed = true;

        /// <summary>
        /// Loads and saves user masks from the user masks file. Its selection event writes into the
        /// current mask, and UpdateMask hands it the mask to save.
        /// </summary>
        private readonly RangeMaskPersistence rangeMaskPersistence;

        public GraphViewerVM()
        {
            // AcceptsUnsortedData lets points be appended out of X order without SciChart raising
            // an error, because mask ranges are appended in whatever order they come.
            MaskSciChart = new XyDataSeries<double, int>() { AcceptsUnsortedData = true };
            TempMaskSciChart = new XyDataSeries<double, int>() { AcceptsUnsortedData = true };

            rangeMaskPersistence = new RangeMaskPersistence(ElvoTraDirectories.Instance.SpectralUserMasksFile);
            // A mask picked in the user masks dialog replaces all ranges of the current mask; when
            // there is no MaskVM, the selection is dropped.
            rangeMaskPersistence.OnNewMaskSelected += aRangeMask => MaskVM?.Mask.OverwriteAllWithMask(aRangeMask);

            OpenUserMasksCommand = new ActionCommand(() => rangeMaskPersistence.ShowUserMasksDialog());
            // The command parameter selects the export kind; see export.
            ExportCommand = new ActionCommand<string>(p => export(p));
        }

        /// <summary>
        /// Set by the view; cloneForExport reads the live Y axis mode and visible ranges from it
        /// when it is present.
        /// </summary>
        public GraphViewerView GraphViewer { get; set; }

        public ICommand OpenUserMasksCommand { get; }
        public XyDataSeries<double, int> MaskSciChart { get; }
        public XyDataSeries<double, int> TempMaskSciChart { get; }

        /// <summary>
        /// Call after the mask changes: rebuilds MaskSciChart from the mask ranges and gives the
        /// mask to the persistence for saving. When MaskVM is null, the series keeps its old points
        /// and null is passed on.
        /// </summary>
        public void UpdateMask()
        {
            updateSciChartMask();
            rangeMaskPersistence.SetCurrentMaskForSave(MaskVM?.Mask);
        }

        /// <summary>
        /// Shows the range being dragged as a preview in TempMaskSciChart: a start point at Min
        /// with value 1 and an end point at Max with value 0. For example, a range from 100 to 250
        /// gives (100,1) and (250,0). A range with no width leaves the series empty.
        /// </summary>
        internal void MaskChangingFromViewer(DoubleRange aMaskRange)
        {
            TempMaskSciChart.Clear();
            if (aMaskRange.Diff > 0)
            {
                TempMaskSciChart.Append(aMaskRange.Min, 1);
                TempMaskSciChart.Append(aMaskRange.Max, 0);
            }

            // RangeMode.None redraws the surface without rescaling the axes to the new points.
            TempMaskSciChart.InvalidateParentSurface(RangeMode.None);
        }

        /// <summary>
        /// Commits a dragged range to the mask: aMaskValue true sets the range and false clears it.
        /// A mask that allows only one range refuses a clear and shows a message instead.
        /// </summary>
        internal void MaskChangedFromViewer(DoubleRange aMaskRange, bool aMaskValue)
        {
            if (MaskVM == null)
                return;

            // Holding either Shift key turns a set into a clear. For example, aMaskValue true with
            // Shift held gives false, so the range is cleared; aMaskValue false is never turned
            // into a set.
            var showOverwriteMode = aMaskValue;
            if (showOverwriteMode)
                showOverwriteMode = !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift);

            try
            {
                if (showOverwriteMode)
                {
                    MaskVM.Mask.SetMaskRange(aMaskRange);
                }
                else
                {
                    if (MaskVM.Mask.AllowOnlyOneRange)
                        DialogHelper.ShowInformation("Mask must be a single range.\nOnly \"Set Mask\" is allowed");
                    else
                        MaskVM.Mask.ClearMaskRange(aMaskRange);
                }
            }
            finally
            {
                // Runs even when the mask call throws, so no stale preview stays in the series.
                TempMaskSciChart.Clear();
            }
        }

        /// <summary>
        /// Each mask range becomes two points, Min with 1 and Max with 0. For example, ranges 100
        /// to 200 and 300 to 400 give (100,1), (200,0), (300,1), (400,0).
        /// </summary>
        private void updateSciChartMask()
        {
            if (MaskVM == null)
                return;

            MaskSciChart.Clear();
            foreach (var range in MaskVM.Mask.Ranges)
            {
                MaskSciChart.Append(range.Min, 1);
                MaskSciChart.Append(range.Max, 0);
            }

            MaskSciChart.InvalidateParentSurface(RangeMode.None);
        }

        /// <summary>
        /// Restores the default range of MaskVM; does nothing when no MaskVM is set.
        /// </summary>
        internal void ResetMaskFromViewer()
        {
            if (MaskVM == null)
                return;

            MaskVM.UseDefault();
        }

        /// <summary>
        /// Renders a clone of the current graph to a bitmap, writes it as a PNG under a new
        /// temporary file name and returns that name. It also sets IsExport on this instance, not
        /// only on the clone.
        /// </summary>
        public string ExportToTemporaryPNGAndGetFileName()
        {
            var fileName = FileHelper.GetElvoTraTempFileName(".png");
            IsExport = true;
            var export = new Export(cloneForExport());
            var bitmapToExport = export.CreateBitmapFromSciChart();
            Export.ExportBitmapToFile(fileName, new PngBitmapEncoder(), bitmapToExport);
            return fileName;
        }

        private bool showButtons = true;
        /// <summary>
        /// Like the other properties here, the setter stores the value and notifies only when it
        /// differs, so assigning the same value raises no change.
        /// </summary>
        public bool ShowButtons
        {
            get { return showButtons; }
            set
            {
                if (showButtons != value)
                {
                    showButtons = value;
                    PropChanged();
                }
            }
        }

        private bool isExport;
        /// <summary>
        /// Set to true on every export clone and by ExportToTemporaryPNGAndGetFileName.
        /// </summary>
        public bool IsExport
        {
            get { return isExport; }
            set
            {
                if (isExport != value)
                {
                    isExport = value;
                    PropChanged();
                }
            }
        }

        private Brush exportBackground = Brushes.White;
        public Brush ExportBackground
        {
            get { return exportBackground; }
            set
            {
                if (exportBackground != value)
                {
                    exportBackground = value;
                    PropChanged();
                }
            }
        }

        /// <summary>
        /// The spectra shown by the viewer; cloneForExport copies each item with Clone.
        /// </summary>
        private ObservableCollection<DisplaySpectrum> dataSeriesList = new ObservableCollection<DisplaySpectrum>();
        public ObservableCollection<DisplaySpectrum> DataSeriesList
        {
            get { return dataSeriesList; }
            set
            {
                if (dataSeriesList != value)
                {
                    dataSeriesList = value;
                    PropChanged();
                }
            }
        }

        private double? verticalHighlightLineX1;
        public double? VerticalHighlightLineX1
        {
            get { return verticalHighlightLineX1; }
            set
            {
                if (verticalHighlightLineX1 != value)
                {
                    verticalHighlightLineX1 = value;
                    PropChanged();
                }
            }
        }

        private double? verticalhighlightLineX2;
        public double? VerticalHighlightLineX2
        {
            get { return verticalhighlightLineX2; }
            set
            {
                if (verticalhighlightLineX2 != value)
                {
                    verticalhighlightLineX2 = value;
                    PropChanged();
                }
            }
        }

        private MaskAndDefaultVM maskVM;
        /// <summary>
        /// Assigning a different mask also runs UpdateMask, so the mask series and the persistence
        /// follow the new mask right away.
        /// </summary>
        public MaskAndDefaultVM MaskVM
        {
            get { return maskVM; }
            set
            {
                if (maskVM != value)
                {
                    maskVM = value;
                    PropChanged();
                    UpdateMask();
                }
            }
        }

        #region Mouse State

        private MouseMode currentMouseMode;
        public MouseMode CurrentMouseMode
        {
            get { return currentMouseMode; }
            set
            {
                if (currentMouseMode != value)
                {
                    currentMouseMode = value;
                    PropChanged();
                    Logger.Log("Graph Viewer: Mouse Mode = " + value.ToString(), LogLevel.Detail);
                }
            }
        }

        /// <summary>
        /// Sets the mouse mode without the equality check and logging that CurrentMouseMode does,
        /// and always raises the change, even for the same mode.
        /// </summary>
        public void SetCurrentMouseMode(MouseMode aMouseMode)
        {
            currentMouseMode = aMouseMode;
            Changed(nameof(CurrentMouseMode));
        }

        #endregion

        #region Axes - Font, Colors

        private string xAxisTitle = "Raman Shift [1/cm]";
        public string XAxisTitle
        {
            get { return xAxisTitle; }
            set
            {
                if (xAxisTitle != value)
                {
                    xAxisTitle = value;
                    PropChanged();
                }
            }
        }

        private string yAxisTitle = "CCD Cts";
        public string YAxisTitle
        {
            get { return yAxisTitle; }
            set
            {
                if (yAxisTitle != value)
                {
                    yAxisTitle = value;
                    PropChanged();
                }
            }
        }

        private double axisLineWidth = 1.0;
        public double AxisLineWidth
        {
            get { return axisLineWidth; }
            set
            {
                if (axisLineWidth != value)
                {
                    axisLineWidth = value;
                    PropChanged();
                }
            }
        }

        private double axisTickFontSize = 12;
        public double AxisTickFontSize
        {
            get { return axisTickFontSize; }
            set
            {
                if (axisTickFontSize != value)
                {
                    axisTickFontSize = value;
                    PropChanged();
                }
            }
        }

        private double axisTickLength = 5;
        public double AxisTickLength
        {
            get { return axisTickLength; }
            set
            {
                if (axisTickLength != value)
                {
                    axisTickLength = value;
                    PropChanged();
                }
            }
        }

        private double axisTitleFontSize = 12;
        public double AxisTitleFontSize
        {
            get { return axisTitleFontSize; }
            set
            {
                if (axisTitleFontSize != value)
                {
                    axisTitleFontSize = value;
                    PropChanged();
                }
            }
        }

        /// <summary>
        /// Falls back from the requested font to Verdana and then to the system message font, so a
        /// name that cannot be converted still yields a font.
        /// </summary>
        public static FontFamily GetFontFamilyByNameOrDefault(string aName)
        {
            try
            {
                return (FontFamily)new FontFamilyConverter().ConvertFrom(aName);
            }
            catch
            {
                try
                {
                    return (FontFamily)new FontFamilyConverter().ConvertFrom("Verdana");
                }
                catch
                {
                    return SystemFonts.MessageFontFamily;
                }
            }
        }

        private FontFamily fontFamily = GetFontFamilyByNameOrDefault("Verdana");
        public FontFamily FontFamily
        {
            get { return fontFamily; }
            set
            {
                if (fontFamily != value)
                {
                    fontFamily = value;
                    PropChanged();
                }
            }
        }

        private double legendFontSize = 12.0;
        public double LegendFontSize
        {
            get { return legendFontSize; }
            set
            {
                if (legendFontSize != value)
                {
                    legendFontSize = value;
                    PropChanged();
                }
            }
        }

        #endregion

        #region XAxis

        /// <summary>
        /// Sets IgnoreZoomYRange to the range -50 to 50.
        /// </summary>
        public void SetIgnoreZoomRangeAroundZeroRamanWavenumbers()
        {
            IgnoreZoomYRange = new DoubleRange(-50, 50);
        }

        /// <summary>
        /// Additionally sets both ShowHideRayleigh and HideRayleigh to true.
        /// </summary>
        public void SetIgnoreZoomRangeAndHideRayleigh()
        {
            SetIgnoreZoomRangeAroundZeroRamanWavenumbers();
            ShowHideRayleigh = true;
            HideRayleigh = true;
        }

        /// <summary>
        /// These delegates are assigned by the view. AutoZoomX is called when
        /// AutoZoomXAxisOnDataChange turns on, and that call does nothing if the delegate is null.
        /// </summary>
        public Func<DoubleRange> GetVisibleXRange;

        public Action<DoubleRange> ZoomX;
        public Action AutoZoomX;

        private DoubleRange ignoreZoomYRange = null;
        public DoubleRange IgnoreZoomYRange
        {
            get { return ignoreZoomYRange; }
            set
            {
                if (ignoreZoomYRange != value)
                {
                    ignoreZoomYRange = value;
                    PropChanged();
                }
            }
        }

        private DoubleRange xAxisMinimumZoomRange;
        public DoubleRange XAxisMinimumZoomRange
        {
            get { return xAxisMinimumZoomRange; }
            set
            {
                if (xAxisMinimumZoomRange != value)
                {
                    xAxisMinimumZoomRange = value;
                    PropChanged();
                }
            }
        }

        private bool considerMaskOnZoomChanged = false;
        public bool ConsiderMaskOnZoomChanged
        {
            get { return considerMaskOnZoomChanged; }
            set
            {
                if (considerMaskOnZoomChanged != value)
                {
                    considerMaskOnZoomChanged = value;
                    PropChanged();
                }
            }
        }

        private bool showHideRayleigh;
        public bool ShowHideRayleigh
        {
            get { return showHideRayleigh; }
            set
            {
                if (showHideRayleigh != value)
                {
                    showHideRayleigh = value;
                    PropChanged();
                }
            }
        }

        private bool hideRayleigh;
        public bool HideRayleigh
        {
            get { return hideRayleigh; }
            set
            {
                if (hideRayleigh != value)
                {
                    hideRayleigh = value;
                    PropChanged();
                }
            }
        }

        #endregion

        #region YAxis

        public Action AutoZoomY;
        public Action AutoZoomXY;

        /// <summary>
        /// Only switching to true triggers AutoZoomY at once; switching off keeps the current zoom.
        /// The mouse zoom modifiers set this to false after a manual zoom.
        /// </summary>
        private bool autoZoomYAxisOnDataChange = true;
        public bool AutoZoomYAxisOnDataChange
        {
            get { return autoZoomYAxisOnDataChange; }
            set
            {
                if (autoZoomYAxisOnDataChange != value)
                {
                    autoZoomYAxisOnDataChange = value;
                    PropChanged();
                    Logger.Log("Graph Viewer: Auto Zoom Y On Data Change = " + value.ToString(), LogLevel.Detail);
                    if (value)
                        AutoZoomY?.Invoke();
                }
            }
        }

        /// <summary>
        /// Same pattern for X: turning it on calls AutoZoomX, and rubber-band zoom, panning or
        /// Shift-wheel zoom turn it off.
        /// </summary>
        private bool autoZoomXAxisOnDataChange = true;
        public bool AutoZoomXAxisOnDataChange
        {
            get { return autoZoomXAxisOnDataChange; }
            set
            {
                if (autoZoomXAxisOnDataChange != value)
                {
                    autoZoomXAxisOnDataChange = value;
                    PropChanged();
                    Logger.Log("Graph Viewer: Auto Zoom X On Data Change = " + value.ToString(), LogLevel.Detail);
                    if (value)
                        AutoZoomX?.Invoke();
                }
            }
        }

        /// <summary>
        /// Called with the new minimum whenever VisibleYRangeMin gets a new non-null value.
        /// </summary>
        public Action<double> ZoomYMin;

        private double? visibleYRangeMin = null;
        public double? VisibleYRangeMin
        {
            get { return visibleYRangeMin; }
            set
            {
                if (visibleYRangeMin != value)
                {
                    visibleYRangeMin = value;
                    PropChanged();
                    // Setting null only stores it and raises the change, without zooming.
                    if (VisibleYRangeMin.HasValue)
                        ZoomYMin?.Invoke(VisibleYRangeMin.Value);
                }
            }
        }

        #endregion

        #region Traces

        private bool showLegend;
        public bool ShowLegend
        {
            get { return showLegend; }
            set
            {
                if (showLegend != value)
                {
                    showLegend = value;
                    PropChanged();
                }
            }
        }

        /// <summary>
        /// Raised after either relative legend coordinate changes.
        /// </summary>
        public event Action OnLegendPosChanged;

        private double legendRelativePosX = 0.05;
        public double LegendRelativePosX
        {
            get { return legendRelativePosX; }
            set
            {
                if (legendRelativePosX != value)
                {
                    // Values are clamped to the range 0 to 0.95; for example, 1.3 is stored as
                    // 0.95 and -0.2 as 0. The equality check runs before clamping, so setting 1.3
                    // while 0.95 is stored still raises both notifications.
                    if (value < 0)
                        value = 0;

                    if (value > 0.95)
                        value = 0.95;

                    legendRelativePosX = value;
                    PropChanged();
                    OnLegendPosChanged?.Invoke();
                }
            }
        }

        private double legendRelativePosY = 0.05;
        public double LegendRelativePosY
        {
            get { return legendRelativePosY; }
            set
            {
                if (legendRelativePosY != value)
                {
                    // Same clamping as LegendRelativePosX.
                    if (value < 0)
                        value = 0;

                    if (value > 0.95)
                        value = 0.95;

                    legendRelativePosY = value;
                    PropChanged();
                    OnLegendPosChanged?.Invoke();
                }
            }
        }

        private bool antiAliasing;
        public bool AntiAliasing
        {
            get { return antiAliasing; }
            set
            {
                if (antiAliasing != value)
                {
                    antiAliasing = value;
                    PropChanged();
                }
            }
        }

        #endregion

        /// <summary>
        /// Starting Y axis mode and ranges; cloneForExport sets them on each clone.
        /// </summary>
        public YAxisMode InitialYAxisMode { get; set; }
        public SciChart.Data.Model.DoubleRange[] InitialYAxisRanges { get; set; }

        public SciChart.Data.Model.DoubleRange XAxisRange { get; set; }

        public Func<BitmapSource> CreateBitmapSource;

        private LegendModifier sciChartLegendModifier;

        public LegendModifier SciChartLegendModifier
        {
            get { return sciChartLegendModifier; }
            set
            {
                if (sciChartLegendModifier != value)
                {
                    sciChartLegendModifier = value;
                    PropChanged();
                }
            }
        }

        public ActionCommand<string> ExportCommand { get; }
        /// <summary>
        /// Runs only after the license check passes, then clones the graph and binds a new export
        /// view to the export's VM. The parameter picks the action: Preview shows that view in a
        /// maximized modal window, ExportToFile calls ExportToFileAskUser, and ExportToClipboard
        /// copies the bitmap. Any other string builds the clone and does nothing more.
        /// </summary>
        private void export(string param)
        {
            if (!LicenseProvider.ShowNoLicenseInfoIfNotLicensed(ExportLicensed))
                return;
            Logger.Log("Graph Viewer: Export " + param, LogLevel.Detail);
            var export = new Export(cloneForExport());
            var exportView = new ExportView();
            exportView.DataContext = export.VM;

            switch (param)
            {
                case "Preview":
                    showUserControlInMaximizedDialog(exportView);
                    break;
                case "ExportToFile":
                    export.ExportToFileAskUser();
                    break;
                case "ExportToClipboard":
                    export.ExportBitmapToClipboard();
                    break;
            }
        }

        /// <summary>
        /// Builds a new view model carrying the display settings copied below, plus a Clone of each
        /// spectrum. Settings not copied here, such as font sizes, FontFamily, AntiAliasing and
        /// MaskVM, keep the clone's own defaults. The clone also creates its own
        /// RangeMaskPersistence in its constructor.
        /// </summary>
        private GraphViewerVM cloneForExport()
        {
            var clone = new GraphViewerVM();
            clone.ExportLicensed = ExportLicensed;
            clone.ExportGraphOptions = ExportGraphOptions;

            clone.IsExport = true;
            clone.ExportBackground = ExportBackground;
            clone.IgnoreZoomYRange = IgnoreZoomYRange;
            clone.XAxisTitle = XAxisTitle;
            clone.YAxisTitle = YAxisTitle;
            clone.HideRayleigh = HideRayleigh;
            clone.ShowHideRayleigh = ShowHideRayleigh;
            clone.ShowLegend = ShowLegend;
            clone.LegendRelativePosX = LegendRelativePosX;
            clone.LegendRelativePosY = LegendRelativePosY;
            foreach (var v in DataSeriesList)
                clone.DataSeriesList.Add(v.Clone());

            clone.XAxisRange = XAxisRange;
            // When GraphViewer is set, takes the Y axis mode and visible ranges from the live view
            // so the export matches the current zoom; otherwise the stored initial values pass
            // through.
            clone.InitialYAxisMode = GraphViewer?.YAxes.CurrentYAxisMode ?? InitialYAxisMode;
            clone.InitialYAxisRanges = GraphViewer?.YAxes.YAxisList.Select(x => (SciChart.Data.Model.DoubleRange)x.VisibleRange).ToArray() ?? InitialYAxisRanges;
            return clone;
        }

        /// <summary>
        /// Hosts the control in a modal window owned by the active window that starts maximized;
        /// Width and Height give its size once restored. The window shares the control's
        /// DataContext.
        /// </summary>
        private static void showUserControlInMaximizedDialog(FrameworkElement aUserControl)
        {
            var wnd = new ElvoTraWindow()
            {
                Title = "ElvoTra Graph Export",
                Owner = WindowHelper.GetActiveWindow(),
                Width = 1200,
                Height = 700,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                WindowState = WindowState.Maximized,
                UseLayoutRounding = true,
                DataContext = aUserControl.DataContext,
                Content = aUserControl
            };
            wnd.ShowDialog();
        }

    }
}
