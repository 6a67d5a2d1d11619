/*
 * Shows a set of spectra as lines, mountains or scatter points in a SciChart chart and keeps that
 * chart in step with a GraphViewerVM taken from the DataContext. The constructor builds the
 * commands, the zoom manager, the two mask series, the Y-axis helper and the chart modifiers. A
 * DataContext change unbinds the old view model and binds the new one. Binding gives the view
 * model delegates for zooming and bitmap export, mirrors its DataSeriesList into renderable series
 * and subscribes to its property changes. Events from each DisplaySpectrum then restyle its series
 * or refresh its data and apply the auto-zoom policy the view model selects.
 */
using OpenCvSharp.Extensions;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Common.MarkupExtensions;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ElvoTra.Base;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
namespace ElvoTra.Base.UI.GraphViewer
{
    /// <summary>
    /// Interaction logic for GraphViewerView.xaml
    /// </summary>
    public partial class GraphViewerView : UserControl
    {
        /// <summary>
        /// Use this member to call ZoomManager functions. Use this member instead of the GraphViewerVM-functions.
        /// </summary>
        public readonly SciChartZoomManager ZoomManager;

        /// <summary>
        /// Holds one entry per bound DisplaySpectrum; the two mask series are never in it, so its
        /// Count is the number of real graphs, used for color indices and HasMultipleGraphs.
        /// </summary>
        public List<SciChartSeriesAndDisplaySpectrum> graphInfoList = new List<SciChartSeriesAndDisplaySpectrum>(); // Enthält die aktuellen Linien im Chart und die zugehörigen DisplaySpectrums
        /// <summary>
        /// Created hidden with no visibility checkboxes; it is handed to the view model while bound
        /// so the view model can work with the legend.
        /// </summary>
        public LegendModifier SciChartLegendModifier { get; }

        /// <summary>
        /// Delegates to SciChartHelpers with a 100 by 100 size, for charts that must render without
        /// having been shown.
        /// </summary>
        public void EnableRenderingIfNeverShown()
        {
            SciChartHelpers.EnableRenderingIfNeverShown(sciChart, 100, 100);
        }

        /// <summary>
        /// Order matters: commands and the HasMultipleGraphs value are set before
        /// InitializeComponent, and the chart-dependent members after it, because sciChart and the
        /// other named XAML elements only exist once InitializeComponent has run.
        /// </summary>
        public GraphViewerView()
        {
            SciChartElvoTraLicense.InitSciChartLicense();
            EffectManager.Instance.EnableDropShadows = false;

            // Works this early because graphInfoList comes from its field initializer, which runs
            // before the constructor body; with the list still empty it sets HasMultipleGraphs to
            // false.
            updateHasMultipleGraphs();

            // The command properties are get-only and raise no change notification, so they are
            // filled before the XAML is loaded and read.
            ZoomIntoPeakCommand = new ActionCommand(() =>
            {
                Logger.Log("Graph Viewer: Zoom into Peak");
                ZoomManager.ZoomIntoPeak();
                // Zooming into a peak turns off automatic X zoom on data change, so the next data
                // update keeps the peak view instead of zooming back out.
                if (GraphViewerVMOrNull != null)
                {
                    GraphViewerVMOrNull.AutoZoomXAxisOnDataChange = false;
                }
            });

            AutoZoomXCommand = new ActionCommand(() =>
            {
                Logger.Log("Graph Viewer: Auto Zoom X");
                // The toolbar commands pass true to animate the zoom; calls from the view model
                // use the default false.
                AutoZoomX(true);
            });

            AutoZoomYCommand = new ActionCommand(() =>
            {
                Logger.Log("Graph Viewer: Auto Zoom Y");
                AutoZoomY(true);
            });

            SetMaskToDefaultCommand = new ActionCommand(() =>
            {
                setMaskToDefault();
            });
            ClearCompleteMaskCommand = new ActionCommand(() =>
            {
                clearCompleteMask();
            });


            InitializeComponent();

            ZoomManager = new SciChartZoomManager(sciChart, this);
            sciChart.ViewportManager = ZoomManager;

            // The context menu is not part of this control's visual tree, so without this shared
            // name scope, names used inside the menu would not resolve to elements of this
            // control.
            NameScope.SetNameScope(exportContextMenu, NameScope.GetNameScope(this)); // fix Name-Resolution



            // Mask series drawn on the separate mask Y axis as a digital (step) mountain with no
            // outline; the fill is red with alpha 34 of 255, so masked X ranges show as a faint
            // red band over the graphs.
            renderableSeriesMask = new FastMountainRenderableSeries()
            { 
                YAxisId = YAxesVM.YAxisMaskID,
                AntiAliasing = false,
                Fill = new SolidColorBrush(new Color() { A = 34, R = 255 }),
                IsDigitalLine = true, StrokeThickness = 0
            };

            // Same look as the mask series; its data comes from the view model's TempMaskSciChart,
            // so a mask edit in progress is drawn separately from the committed mask.
            renderableSeriesTempMask = new FastMountainRenderableSeries()
            {
                YAxisId = YAxesVM.YAxisMaskID,
                AntiAliasing = false,
                Fill = new SolidColorBrush(new Color() { A = 34, R = 255 }),
                IsDigitalLine = true, StrokeThickness = 0
            };

            // YAxesVM needs the chart from InitializeComponent and is built before clearGraphList,
            // which calls YAxes.UpdateYAxes.
            YAxes = new YAxesVM(sciChart, this);

            // Each custom modifier receives this view so it can reach the zoom manager and the
            // mask callbacks such as MaskChanging and MaskChanged.
            sciChartModifiers.ChildModifiers.Add(new ZoomModifierEx(this));
            sciChartModifiers.ChildModifiers.Add(new ZoomPanModifierEx(this));
            sciChartModifiers.ChildModifiers.Add(new MaskHandler(this));
            sciChartModifiers.ChildModifiers.Add(new MouseWheelZoomModifierEx(this));

            SciChartLegendModifier = new LegendModifier()
            {
                ShowLegend = false,
                Orientation = Orientation.Vertical,
                ShowVisibilityCheckboxes = false
            };
            sciChartModifiers.ChildModifiers.Add(SciChartLegendModifier);

            // With no view model bound yet, the IsExport check in clearGraphList passes, so this
            // leaves the chart holding only the two mask series.
            clearGraphList();

            Loaded += (s, e) =>
            {
                SciChartHelpers.FixSciChartProblemsOnLoaded(sciChart);
            };

            DataContextChanged += graphViewer_DataContextChanged;
            // Covers a DataContext that is already set when the handler is attached, since that
            // case raises no DataContextChanged event.
            var aVM = (DataContext as GraphViewerVM); if (aVM != null) { bindToViewModel(aVM); }


            // Axes can be rebuilt by YAxesVM, and new axes would not carry the current fonts and
            // tick style until this runs.
            YAxes.OnAxesChanged += () => adjustAxisFontsAndTicks();
        }

        private void graphViewer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unbinding first removes the old view model's delegates and event handlers, so a view
            // model the view no longer shows never reaches this view and handlers are never
            // attached twice.
            unbindFromViewModelIfNecessary();
            var vm = e.NewValue as GraphViewerVM; if (vm != null) { bindToViewModel(vm); }
        }


        #region Binding to View-Model
        /// <summary>
        /// Non-null only between bindToViewModel and unbindFromViewModelIfNecessary; most methods
        /// return early or do nothing while it is null.
        /// </summary>
        public GraphViewerVM GraphViewerVMOrNull { get; private set; }

        private void bindToViewModel(GraphViewerVM aVM)
        {
            // The delegates installed here let the view model run zoom and bitmap export on this
            // view without referencing the chart; unbinding sets each of them back to null.
            aVM.CreateBitmapSource = () => sciChart.ExportToBitmapSource();

            GraphViewerVMOrNull = aVM;
            GraphViewerVMOrNull.GraphViewer = this;

            renderableSeriesMask.DataSeries = aVM.MaskSciChart;
            renderableSeriesTempMask.DataSeries = aVM.TempMaskSciChart;
            GraphViewerVMOrNull.SciChartLegendModifier = SciChartLegendModifier;

            aVM.AutoZoomX = () => AutoZoomX();
            aVM.AutoZoomY = () => AutoZoomY();
            aVM.AutoZoomXY = () => AutoZoomXY();
            aVM.ZoomX = (aRange) => ZoomX(aRange);
            aVM.ZoomYMin = (aValue) => ZoomYMin(aValue);
            aVM.GetVisibleXRange = () => ZoomManager.VisibleXRange;

            // Runs after GraphViewerVMOrNull is set, so an export view model (IsExport) gets a
            // chart without the mask series.
            clearGraphList();
            seriesListInVM = aVM.DataSeriesList;
            seriesListInVM.CollectionChanged += dataSeriesList_CollectionChanged;
            // aDontZoomOut is true because the full XY auto zoom below runs only after the initial
            // Y axis mode is set; zooming here would be repeated straight away.
            addGraphs(aVM.DataSeriesList.ToArray(), true);
            aVM.PropertyChanged += graphViewerVM_PropertyChanged;

            YAxes.SetCurrentYAxisMode(aVM.InitialYAxisMode, false);

            updateMouseMode();

            ZoomManager.AutoZoomXY(false);

            // An existing X range on the view model is kept; only a missing one is filled from the
            // zoom manager, either with or without the masks.
            if (aVM.XAxisRange == null)
            {
                aVM.XAxisRange = ZoomManager.GetXRangeWithOrWithoutMasks();
            }
            // Initial ranges apply only when there is exactly one per axis, matched by index; for
            // example two ranges with two axes set both, while three ranges with two axes set
            // none.
            if (aVM.InitialYAxisRanges != null && aVM.InitialYAxisRanges.Length == YAxes.YAxisList.Count)
            {
                for (int i = 0; i < aVM.InitialYAxisRanges.Length; i++)
                {
                    YAxes.YAxisList[i].VisibleRange = aVM.InitialYAxisRanges[i];
                }
            }

            // Applied after the initial Y ranges, so this minimum is the last Y zoom step of
            // binding.
            if(aVM.VisibleYRangeMin != null)
            {
                ZoomYMin(aVM.VisibleYRangeMin.Value);
            }

            // Styling runs last so the lines, the border thickness and the axis fonts reflect the
            // view model's settings once the axes exist.
            updateAllLineDrawings();
            updateGridLinesForAxes();
            adjustAxisFontsAndTicks();
        }

        private void unbindFromViewModelIfNecessary()
        {
            if (GraphViewerVMOrNull == null)
            {
                return;
            }
            var aVM = GraphViewerVMOrNull;
            aVM.ZoomX = null;
            aVM.AutoZoomX = null;
            aVM.AutoZoomY = null;
            aVM.AutoZoomXY = null;
            aVM.ZoomYMin = null;
            
            // The legend modifier is cleared only when it is still this view's own, so a modifier
            // set on the view model by something else stays in place.
            if (aVM.SciChartLegendModifier == SciChartLegendModifier) { aVM.SciChartLegendModifier = null; }
            aVM.GetVisibleXRange = null;
            aVM.CreateBitmapSource = null;

            aVM.GraphViewer = null;

            renderableSeriesMask.DataSeries = null;
            renderableSeriesTempMask.DataSeries = null;

            // Uses the stored collection rather than aVM.DataSeriesList, because the view model
            // may have replaced its list since the handler was attached.
            if (seriesListInVM != null)
            {
                seriesListInVM.CollectionChanged -= dataSeriesList_CollectionChanged;
                seriesListInVM = null;
            }
            aVM.PropertyChanged -= graphViewerVM_PropertyChanged;

            // Detaches every spectrum's handlers; clearGraphList still sees the old view model
            // here, so its export check uses that view model.
            clearGraphList();

            GraphViewerVMOrNull = null;
        }

        /// <summary>
        /// The collection this view is currently subscribed to, kept so the handler can be removed
        /// even after the view model swaps in a new list.
        /// </summary>
        ObservableCollection<DisplaySpectrum> seriesListInVM;
        readonly FastMountainRenderableSeries renderableSeriesMask;
        readonly FastMountainRenderableSeries renderableSeriesTempMask;
        private void graphViewerVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler is attached only while a view model is bound and removed before it is
            // cleared, so a null here means the binding order was broken.
            if (GraphViewerVMOrNull == null)
            {
                throw new Exception("GraphViewerVMOrNull is null");
            }

            // A replaced list gets a fresh subscription and is diffed against the current graphs;
            // graphs that are still listed keep their series.
            if (e.PropertyName == nameof(GraphViewerVM.DataSeriesList))
            {
                if (seriesListInVM != null)
                {
                    seriesListInVM.CollectionChanged -= dataSeriesList_CollectionChanged;
                }
                seriesListInVM = GraphViewerVMOrNull.DataSeriesList;
                seriesListInVM.CollectionChanged += dataSeriesList_CollectionChanged;
                updateGraphListFromVM();
            }

            if (e.PropertyName == nameof(GraphViewerVM.MaskVM) || e.PropertyName == nameof(GraphViewerVM.CurrentMouseMode))
            {
                updateMouseMode();
            }

            // Hiding or showing the Rayleigh part changes what X range fits, so the X zoom is
            // redone.
            if (e.PropertyName == nameof(GraphViewerVM.HideRayleigh))
            {
                AutoZoomX();
            }

            if (e.PropertyName == nameof(GraphViewerVM.VerticalHighlightLineX1))
            {
                updateVerticalHighlightLine(e.PropertyName, GraphViewerVMOrNull.VerticalHighlightLineX1);
            }

            if (e.PropertyName == nameof(GraphViewerVM.VerticalHighlightLineX2))
            {
                updateVerticalHighlightLine(e.PropertyName, GraphViewerVMOrNull.VerticalHighlightLineX2);
            }

            // Axis line width drives both the border lines drawn as axes and the tick style, so it
            // is handled here and again in the next block.
            if (e.PropertyName == nameof(GraphViewerVM.AxisLineWidth))
            {
                updateGridLinesForAxes();
            }

            if (e.PropertyName == nameof(GraphViewerVM.AxisTickFontSize) ||e.PropertyName == nameof(GraphViewerVM.AxisTitleFontSize) || e.PropertyName == nameof(GraphViewerVM.AxisLineWidth) ||
                e.PropertyName == nameof(GraphViewerVM.AxisTickLength) || e.PropertyName == nameof(GraphViewerVM.FontFamily))
            {
                adjustAxisFontsAndTicks();
            }

            if (e.PropertyName == nameof(GraphViewerVM.AntiAliasing))
            {
                updateAntiAliasing();
            }
        }

        /// <summary>
        /// Applies to every series in the chart, the mask series included; it is only reached while
        /// a view model is bound, through bindToViewModel or list changes.
        /// </summary>
        private void updateAntiAliasing()
        {
            foreach (IRenderableSeries aItem in sciChart.RenderableSeries)
            {
                aItem.AntiAliasing = GraphViewerVMOrNull.AntiAliasing;
            }
        }

        /// <summary>
        /// One style instance is built per call and shared by the X axis and all Y axes, so every
        /// axis gets the same tick stroke, width and length.
        /// </summary>
        private void adjustAxisFontsAndTicks()
        {
            if (GraphViewerVMOrNull == null)
            {
                return;
            }
            var lineStyle = new Style(typeof(Line));
            lineStyle.Setters.Add(new Setter(Line.StrokeProperty, Brushes.Black));
            lineStyle.Setters.Add(new Setter(Line.StrokeThicknessProperty, GraphViewerVMOrNull.AxisLineWidth));
            // X2 and Y2 both get the tick length, so one style sets the tick length for every
            // axis.
            lineStyle.Setters.Add(new Setter(Line.X2Property, GraphViewerVMOrNull.AxisTickLength));
            lineStyle.Setters.Add(new Setter(Line.Y2Property, GraphViewerVMOrNull.AxisTickLength));

            visibleXAxis.FontSize = GraphViewerVMOrNull.AxisTickFontSize;
            visibleXAxis.FontFamily = GraphViewerVMOrNull.FontFamily;
            visibleXAxis.TitleFontSize = GraphViewerVMOrNull.AxisTitleFontSize;
            visibleXAxis.MajorTickLineStyle = lineStyle;

            for (int i = 0; i < YAxes.YAxisList.Count; i++)
            {
                YAxes.YAxisList[i].FontSize = GraphViewerVMOrNull.AxisTickFontSize;
                YAxes.YAxisList[i].FontFamily = GraphViewerVMOrNull.FontFamily;
                YAxes.YAxisList[i].TitleFontSize = GraphViewerVMOrNull.AxisTitleFontSize;
                YAxes.YAxisList[i].MajorTickLineStyle = lineStyle;
            }
        }

        /// <summary>
        /// The property name doubles as the annotation's Name, so each highlight property has at
        /// most one line; for example VerticalHighlightLineX1 = 5.0 creates or moves the lime line
        /// named after that property to X = 5.0, and setting it to null removes it.
        /// </summary>
        private void updateVerticalHighlightLine(string aIdentifier, double? aX)
        {
            var aVLineTemp = sciChart.Annotations.OfType<VerticalLineAnnotation>().SingleOrNull(x => x.Name == aIdentifier);

            if(aX == null && aVLineTemp != null)
            {
                sciChart.Annotations.Remove(aVLineTemp);
            }
            
            if (aX != null)
            {
                if (aVLineTemp == null)
                {
                    aVLineTemp = new VerticalLineAnnotation() { IsHitTestVisible = false, Name = aIdentifier };
                    aVLineTemp.Stroke = new SolidColorBrush(Colors.Lime);
                    aVLineTemp.StrokeThickness = 1;
                    sciChart.Annotations.Add(aVLineTemp);
                }
                aVLineTemp.X1 = aX.Value;
            }
        }
        #endregion

        /// <summary>
        /// Mask mode controls show only when the view model has a MaskVM; when the mask allows only
        /// one range, clearing is disabled and a current ClearMask mode falls back to Zoom before
        /// the cursor and mask buttons are chosen.
        /// </summary>
        private void updateMouseMode()
        {
            if (GraphViewerVMOrNull == null)
            {
                return;
            }
            MouseModeVisible = GraphViewerVMOrNull.MaskVM != null;
            DisableClearRange = GraphViewerVMOrNull.MaskVM?.Mask.AllowOnlyOneRange ?? false;
            if(DisableClearRange && GraphViewerVMOrNull.CurrentMouseMode == MouseMode.ClearMask)
            {
                GraphViewerVMOrNull.CurrentMouseMode = MouseMode.Zoom;
            }
            bool aIsMaskMouseMode = IsMaskMouseMode();
            if (aIsMaskMouseMode)
            {
                ImageCursor = Cursors.Pen;
            }
            else
            {
                ImageCursor = Cursors.Arrow;
            }
            ShowMaskButtons = aIsMaskMouseMode;
        }



        /// <summary>
        /// Shared by ShowXAxes and ShowYAxes, so changing either one re-applies both visibilities
        /// and the border.
        /// </summary>
        private static void showAxesChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GraphViewerView).showAxesChanged();
        }

        public bool ShowYAxes
        {
            get { return (bool)GetValue(ShowYAxesProperty); }
            set { SetValue(ShowYAxesProperty, value); }
        }

        public bool ShowXAxes
        {
            get { return (bool)GetValue(ShowXAxesProperty); }
            set { SetValue(ShowXAxesProperty, value); }
        }



        public bool HasMultipleGraphs
        {
            get { return (bool)GetValue(HasMultipleGraphsProperty); }
            set { SetValue(HasMultipleGraphsProperty, value); }
        }

        public YAxesVM YAxes
        {
            get { return (YAxesVM)GetValue(YAxesProperty); }
            set { SetValue(YAxesProperty, value); }
        }


        /// <summary>
        /// Returns true only when it acted, letting the mouse handler mark the double-click as
        /// handled and skip the mask reset check.
        /// </summary>
        private bool checkDoubleClickForZoomOut()
        {
            if (GraphViewerVMOrNull ==null)
            {
                return false;
            }

            if (GraphViewerVMOrNull.CurrentMouseMode == MouseMode.Zoom) // Auto-Zoom on Double-Click
            {
                Logger.Log("Graph Viewer: Double-Click Zoom Out");
                ZoomManager.AutoZoomXY(true);
                return true;
            }
            return false;
        }


        #region Zoom Commands


        public void AutoZoomY(bool useAnimation = false)
        {
            ZoomManager.AutoZoomY(useAnimation);
        }
        public void AutoZoomXY(bool useAnimation = false)
        {
            ZoomManager.AutoZoomXY(useAnimation);
        }
        public void ZoomX(DoubleRange aRange)
        {
            ZoomManager.ZoomX(aRange);
        }
        public void ZoomYMin(double aValue)
        {
            ZoomManager.ZoomYMin(aValue);
        }

        /// <summary>
        /// With Y auto zoom on data change enabled, an X auto zoom also refits Y, so Y stays fitted
        /// to the newly visible X range; with no view model bound it does nothing.
        /// </summary>
        public void AutoZoomX(bool useAnimation = false)
        {
            if (GraphViewerVMOrNull == null)
            {
                return;
            }
            if (GraphViewerVMOrNull.AutoZoomYAxisOnDataChange)
            {
                ZoomManager.AutoZoomXY(useAnimation);
                return;
            }
            ZoomManager.AutoZoomX(useAnimation);
        }

        public void ZoomOutOnlyX(bool useAnimation = false)
        {
            ZoomManager.ZoomOutOnlyX(useAnimation);
        }


        #endregion


        #region CursorPosition

        /// <summary>
        /// The cursor is written to both the chart and its parent on each mouse entry, so the pen
        /// cursor of mask modes is shown even if the chart had reset its own cursor.
        /// </summary>
        private void sciChartParent_MouseEnter(object sender, MouseEventArgs e)
        {
            // Fix Bug: Cursor is wrong!
            sciChart.Cursor = ImageCursor;
            sciChartParent.Cursor = ImageCursor;
        }


        public ICommand ZoomIntoPeakCommand { get; }
        public ICommand AutoZoomXCommand { get; }
        public ICommand AutoZoomYCommand { get; }


        public Cursor ImageCursor
        {
            get { return (Cursor)GetValue(ImageCursorProperty); }
            set { SetValue(ImageCursorProperty, value); }
        }

        public bool MouseModeVisible
        {
            get { return (bool)GetValue(MouseModeVisibleProperty); }
            set { SetValue(MouseModeVisibleProperty, value); }
        }



        public bool DisableClearRange
        {
            get { return (bool)GetValue(DisableClearRangeProperty); }
            set { SetValue(DisableClearRangeProperty, value); }
        }

        public bool ShowMaskButtons
        {
            get { return (bool)GetValue(ShowMaskButtonsProperty); }
            set { SetValue(ShowMaskButtonsProperty, value); }
        }



        #endregion

        #region Mask handling
        public ActionCommand SetMaskToDefaultCommand { get; }
        public ActionCommand ClearCompleteMaskCommand { get; }

        /// <summary>
        /// Both mask commands do nothing when there is no view model or no MaskVM.
        /// </summary>
        private void clearCompleteMask()
        {
            GraphViewerVMOrNull?.MaskVM?.Mask.ClearMask();
        }

        private void setMaskToDefault()
        {
            GraphViewerVMOrNull?.MaskVM?.UseDefault();
        }

        /// <summary>
        /// Forwards a mask range that is still being dragged; ignored while no view model is bound.
        /// </summary>
        public void MaskChanging(DoubleRange aMaskRange)
        {
            GraphViewerVMOrNull?.MaskChangingFromViewer(aMaskRange);

        }

        /// <summary>
        /// Forwards the finished range and whether it sets or clears the mask.
        /// </summary>
        public void MaskChanged(DoubleRange aMaskRange, bool aMaskValue)
        {
            GraphViewerVMOrNull?.MaskChangedFromViewer(aMaskRange, aMaskValue);
        }

        private bool checkDoubleClickForResetMask()
        {
            if (GraphViewerVMOrNull == null)
            {
                return false;
            }
            if (IsMaskMouseMode())
            {
                Logger.Log("Graph Viewer: Double-Click Reset Region");
                GraphViewerVMOrNull.ResetMaskFromViewer();
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for SetMask and ClearMask, so Zoom mode and mask mode never both claim a
        /// double-click.
        /// </summary>
        public bool IsMaskMouseMode()
        {
            if (GraphViewerVMOrNull == null)
            {
                return false;
            }
            return GraphViewerVMOrNull.CurrentMouseMode == MouseMode.SetMask || GraphViewerVMOrNull.CurrentMouseMode == MouseMode.ClearMask;

        }


        #endregion




        #region X-Cursor
        public string XCursorLabel
        {
            get { return (string)this.GetValue(XCursorLabelProperty); }
            set { this.SetValue(XCursorLabelProperty, value); }
        }
        #endregion

        #region Single Selection
        /// <summary>
        /// On a double-click the zoom-out check runs first, then the mask reset; a handled
        /// double-click stops here, every other click focuses the chart parent.
        /// </summary>
        private void sciChartParent_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (checkDoubleClickForZoomOut())
                {
                    e.Handled = true;
                    return;
                }
                if (checkDoubleClickForResetMask())
                {
                    e.Handled = true;
                    return;
                }
            }



            sciChartParent.Focus();
        }
        #endregion


        #region Graph Region

        /// <summary>
        /// The chart border serves as the axis lines, left for Y and bottom for X; for example
        /// AxisLineWidth 2 with both axes shown gives Thickness(2, 0, 0, 2), and width 1 is used
        /// when no view model is bound.
        /// </summary>
        private void updateGridLinesForAxes()
        {
            var aLineThickness = GraphViewerVMOrNull?.AxisLineWidth ?? 1;
            if (ShowYAxes && ShowXAxes)
            {
                sciChart.BorderThickness = new Thickness(aLineThickness, 0, 0, aLineThickness);
                return;
            }
            if (ShowXAxes)
            {
                sciChart.BorderThickness = new Thickness(0, 0, 0, aLineThickness);
                return;
            }
            if (ShowYAxes)
            {
                sciChart.BorderThickness = new Thickness(aLineThickness, 0, 0, 0);
                return;
            }
            sciChart.BorderThickness = new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// Colors are picked by graphInfoList.Count at the time of each add, which grows by one per
        /// spectrum, so on an empty chart the first spectrum gets color 0 and the second color 1; a
        /// fill color is assigned only when the line color was also unset.
        /// </summary>
        private void addGraphs(DisplaySpectrum[] aSpectra, bool aDontZoomOut = false)
        {
            foreach (var aItem in aSpectra)
            {
                aItem.OnSpectrumChanged += ramanData_OnDataChanged;
                if (aItem.LineColor == null)
                {
                    aItem.LineColor = GraphColors.GetGraphColor(graphInfoList.Count);
                    if (aItem.FillColor == null)
                    {
                        var aTempColor = GraphColors.GetGraphColor(graphInfoList.Count);
                        if (aItem.DisplayKind == DisplaySpectrumKind.MountainLine)
                        {
                            // Increase Transparency
                            aTempColor = ColorHelper.ColorWithAlpha(aTempColor, 0.5);
                        }
                        aItem.FillColor = aTempColor;
                    }
                }
                aItem.OnLineSettingsChanged += ramanData_OnLineSettingsChanged;
                var aRenderableSeries = new SciChartSeriesAndDisplaySpectrum(aItem);
                // The series is styled before it is added to the chart, so it never appears with
                // default colors.
                updateLineDrawing(aRenderableSeries);
                graphInfoList.Add(aRenderableSeries);

                sciChart.RenderableSeries.Add(aRenderableSeries.RenderableSeries);
            }
            updateHasMultipleGraphs();
            YAxes.UpdateYAxes();

            // Zooming follows the view model's auto-zoom flags unless the caller suppresses it, as
            // bindToViewModel does.
            if (!aDontZoomOut)
            {
                autoZoomOnDataChange();
            }
            updateAntiAliasing();
        }

        /// <summary>
        /// Handlers are detached before the lookup, so a spectrum that is not found throws with its
        /// handlers already removed, and spectra later in the array are left untouched.
        /// </summary>
        private void removeGraphs(DisplaySpectrum[] aSpectra)
        {
            // Remove old renders
            foreach (var aSpectrum in aSpectra)
            {
                aSpectrum.OnSpectrumChanged -= ramanData_OnDataChanged;
                aSpectrum.OnLineSettingsChanged -= ramanData_OnLineSettingsChanged;
                var aItemInGraphInfoList = graphInfoList.SingleOrNull(aItem => aItem.Spectrum == aSpectrum);
                if (aItemInGraphInfoList == null)
                {
                    throw new ArgumentException("Can't find Graph \"" + aSpectrum.Spectrum?.Caption + "\"");
                }
                sciChart.RenderableSeries.Remove(aItemInGraphInfoList.RenderableSeries);
                graphInfoList.Remove(aItemInGraphInfoList);
            }
            updateHasMultipleGraphs();
            YAxes.UpdateYAxes();
        }

        private void clearGraphList()
        {
            // Clearing the chart also removes the mask series, which is why they are added back
            // below unless the bound view model is an export.
            sciChart.RenderableSeries.Clear();
            foreach (var aItem in graphInfoList)
            {
                aItem.Spectrum.OnSpectrumChanged -= ramanData_OnDataChanged;
                aItem.Spectrum.OnLineSettingsChanged -= ramanData_OnLineSettingsChanged;
            }
            graphInfoList.Clear();
            YAxes.UpdateYAxes();

            if (GraphViewerVMOrNull == null || !GraphViewerVMOrNull.IsExport) // If it used as an export, no need in masking
            {
                sciChart.RenderableSeries.Add(renderableSeriesMask);
                sciChart.RenderableSeries.Add(renderableSeriesTempMask);
            }

            updateHasMultipleGraphs();
        }

        private void dataSeriesList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            updateGraphListFromVM();
        }

        /// <summary>
        /// Diffs by collection membership: if the chart shows A and B and the view model lists B
        /// and C, A is removed, C is added and B keeps its series; an empty or missing list clears
        /// everything.
        /// </summary>
        private void updateGraphListFromVM()
        {
            if (seriesListInVM == null || !seriesListInVM.Any())
            {
                clearGraphList();
                return;
            }

            // Remove all items in series, that aren't contained in graph viewer VM
            var aCurrent = graphInfoList.Select(aItem => aItem.Spectrum).ToList();
            var aRemove = aCurrent.Where(x => !seriesListInVM.Contains(x)).ToArray();
            if (aRemove.Any())
            {
                // Removal runs before adding, so new colors are indexed from the remaining graphs;
                // in the example above C is added with Count 1 and gets color 1.
                removeGraphs(aRemove);
            }


            // Add all items in VM, that aren't contained in series
            var aAdd = seriesListInVM.Where(x => !aCurrent.Contains(x)).ToArray();
            if (aAdd.Any())
            {
                addGraphs(aAdd);
            }
        }


        private void ramanData_OnLineSettingsChanged(DisplaySpectrum aData)
        {
            // A spectrum that is no longer tracked is ignored, since its event may still arrive
            // while graphs are being replaced.
            var aItemInGraphInfoList = graphInfoList.SingleOrNull(x => x.Spectrum == aData);
            if (aItemInGraphInfoList != null)
            {
                updateLineDrawing(aItemInGraphInfoList);
            }

        }
        private void updateAllLineDrawings()
        {
            foreach (var aItem in graphInfoList)
            {
                updateLineDrawing(aItem);
            }
        }

        /// <summary>
        /// Stroke defaults to red when the spectrum has no line color; a null StrokeDashArray
        /// leaves the series' current dash array unchanged; any series type other than line,
        /// mountain or scatter throws.
        /// </summary>
        private static void updateLineDrawing(SciChartSeriesAndDisplaySpectrum aSpectrum)
        {
            var aData = aSpectrum.Spectrum;
            aSpectrum.RenderableSeries.StrokeThickness = aData.StrokeThickness;
            aSpectrum.RenderableSeries.Stroke = aData.LineColor ?? Colors.Red;
            switch (aSpectrum.RenderableSeries)
            {
                case FastLineRenderableSeries _:
                    {
                        if (aData.StrokeDashArray != null)
                        {
                            (aSpectrum.RenderableSeries as FastLineRenderableSeries).StrokeDashArray = aData.StrokeDashArray;
                        }
                        break;
                    }
                case FastMountainRenderableSeries _:
                    {
                        (aSpectrum.RenderableSeries as FastMountainRenderableSeries).Fill = new SolidColorBrush(aData.FillColor ?? Colors.Transparent);
                        break;
                    }
                case XyScatterRenderableSeries _:
                    {
                        var aScatter = aSpectrum.RenderableSeries as XyScatterRenderableSeries;
                        aScatter.PointMarker.Fill = aData.FillColor ?? Colors.Red;
                        aScatter.PointMarker.Stroke = aData.LineColor ?? Colors.Red;
                        aScatter.PointMarker.StrokeThickness = aData.StrokeThickness;
                        // Width and Height both come from PointSize, so the scatter markers keep
                        // equal width and height.
                        aScatter.PointMarker.Width = aData.PointSize;
                        aScatter.PointMarker.Height = aData.PointSize;
                        break;
                    }
                default:
                    {
                        throw new Exception("Not Implemented");
                    }
            }
        }

        /// <summary>
        /// The matching series is refreshed from the spectrum, if still tracked, and then the view
        /// model's auto-zoom policy is applied.
        /// </summary>
        private void ramanData_OnDataChanged(DisplaySpectrum aData)
        {
            var aItemInGraphInfoList = graphInfoList.SingleOrNull(x => x.Spectrum == aData);
            aItemInGraphInfoList?.UpdateXySeries();
            autoZoomOnDataChange();
        }

        /// <summary>
        /// Four cases: both flags give an XY zoom, X alone an X zoom, Y alone a Y zoom, and neither
        /// leaves the view unchanged; none of these zooms is animated.
        /// </summary>
        private void autoZoomOnDataChange()
        {
            if (GraphViewerVMOrNull == null)
            {
                return;
            }

            if (GraphViewerVMOrNull.AutoZoomXAxisOnDataChange && GraphViewerVMOrNull.AutoZoomYAxisOnDataChange)
            {
                ZoomManager.AutoZoomXY();
                return;
            }

            if (GraphViewerVMOrNull.AutoZoomXAxisOnDataChange)
            {
                ZoomManager.AutoZoomX();
                return;
            }
            if (GraphViewerVMOrNull.AutoZoomYAxisOnDataChange)
            {
                ZoomManager.AutoZoomY();
                return;
            }
        }

        #endregion

        #region Static (dependency properties etc.)

        #region update Stuff
        /// <summary>
        /// Reached from the callback of both ShowXAxes and ShowYAxes; the border is recalculated
        /// because it draws the axis lines.
        /// </summary>
        private void showAxesChanged()
        {
            visibleXAxis.Visibility = ShowXAxes ? Visibility.Visible : Visibility.Collapsed;
            YAxes.YAxesAreVisible = ShowYAxes;
            updateGridLinesForAxes();
        }

        /// <summary>
        /// Only real graphs count, as the mask series are not in graphInfoList; one spectrum gives
        /// false and two give true.
        /// </summary>
        private void updateHasMultipleGraphs()
        {
            HasMultipleGraphs = graphInfoList.Count > 1;
        }

        #endregion

        #region Show Axes
        /// <summary>
        /// Both axis flags default to true, so a new viewer shows both axes and the left and bottom
        /// border lines.
        /// </summary>
        public static readonly DependencyProperty ShowYAxesProperty = DependencyProperty.Register(
            nameof(ShowYAxes), typeof(bool), typeof(GraphViewerView), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, showAxesChangedCallback));

        public static readonly DependencyProperty ShowXAxesProperty = DependencyProperty.Register(
            nameof(ShowXAxes), typeof(bool), typeof(GraphViewerView), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender, showAxesChangedCallback));
        #endregion

        #region Has Multiple Graphs
        public static readonly DependencyProperty HasMultipleGraphsProperty = DependencyProperty.Register(
          nameof(HasMultipleGraphs), typeof(bool), typeof(GraphViewerView), new PropertyMetadata(false));
        #endregion

        #region Y-Axes
        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(
          nameof(YAxes), typeof(YAxesVM), typeof(GraphViewerView), new PropertyMetadata(null));
        #endregion

        #region Mouse Cursor
        /// <summary>
        /// Starts as the arrow cursor; updateMouseMode switches it to the pen in mask modes.
        /// </summary>
        public static readonly DependencyProperty ImageCursorProperty = DependencyProperty.Register(
          nameof(ImageCursor), typeof(Cursor), typeof(GraphViewerView), new PropertyMetadata(Cursors.Arrow));


        public static readonly DependencyProperty MouseModeVisibleProperty = DependencyProperty.Register(
          nameof(MouseModeVisible), typeof(bool), typeof(GraphViewerView), new PropertyMetadata(false));

        public static readonly DependencyProperty DisableClearRangeProperty = DependencyProperty.Register(
          nameof(DisableClearRange), typeof(bool), typeof(GraphViewerView), new PropertyMetadata(false));


        public static readonly DependencyProperty ShowMaskButtonsProperty = DependencyProperty.Register(
          nameof(ShowMaskButtons), typeof(bool), typeof(GraphViewerView), new PropertyMetadata(false));
        #endregion

        #region X-Cursor
        /// <summary>
        /// Has no default text; nothing in this class sets it, so it keeps whatever value is given
        /// to it from outside.
        /// </summary>
        public static readonly DependencyProperty XCursorLabelProperty = DependencyProperty.Register(
            nameof(XCursorLabel), typeof(string), typeof(GraphViewerView), new PropertyMetadata(null));
        #endregion
        #endregion


    }
}
