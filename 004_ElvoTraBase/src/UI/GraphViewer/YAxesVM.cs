/*
 * Manages the graph viewer's SciChart Y axes for the current mode. In SameY one shared axis serves
 * all series, and in Overlay and Stack each graph gets its own axis. In Stack the axes are spread
 * across grid rows with a tinted background. Each rebuild clears the surface's axes, adds a
 * collapsed mask axis first, then adds the visible axes. UpdateYAxes runs on every mode or
 * visibility change: it rebuilds the axes, lays them out, regenerates the left-axes panel template
 * from the axis count, and finally raises OnAxesChanged.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;


namespace ElvoTra.Base.UI.GraphViewer
{
    public class YAxesVM : VMBase
    {

        /// <summary>
        /// Holds only the visible axes, never the mask axis; in multi-axis modes, index i belongs
        /// to graphInfoList[i].
        /// </summary>
        public List<NumericAxis> YAxisList = new List<NumericAxis>();

        private YAxisMode currentYAxisMode = YAxisMode.SameY;


        private readonly SciChartSurface sciChart;
        private readonly GraphViewerView graphViewer;
        public readonly static string YAxisMaskID = "YAxisMask";

        public YAxesVM(SciChartSurface aSciChart, GraphViewerView aGraphViewer)
        {
            sciChart = aSciChart;
            graphViewer = aGraphViewer;
        }

        public event Action OnAxesChanged;

        /// <summary>
        /// Only calls that come through the property setter pass userTriggered as true, so only
        /// those are logged.
        /// </summary>
        public void SetCurrentYAxisMode(YAxisMode aAxisMode, bool userTriggered = false)
        {
            currentYAxisMode = aAxisMode;
            base.Changed("CurrentYAxisMode");

            UpdateYAxes();

            if (userTriggered)
            {
                Logger.Log($"Graph Viewer: Y Axis Mode = {aAxisMode.ToString()}", LogLevel.Info);
            }
        }

        public YAxisMode CurrentYAxisMode
        {
            get => currentYAxisMode;
            set => SetCurrentYAxisMode(value, true);
        }

        public void UpdateYAxes()
        {
            if (CurrentYAxisMode == YAxisMode.SameY)
            {
                createSingleYAxisForAllGraphs();
            }
            else if (CurrentYAxisMode == YAxisMode.Overlay || CurrentYAxisMode == YAxisMode.Stack)
            {
                createMultipleYAxesForEachGraph();
            }


            // Layout runs after the axes are created, because it walks the freshly filled
            // YAxisList.
            if (CurrentYAxisMode == YAxisMode.Stack)
            {
                prepareYAxisForStackMode();
            }
            else
            { 
                prepareYAxisForNonStackMode();
            }

            // Must run after the axes are built, since the number of grid rows depends on
            // YAxisList.Count.
            updateSciChartLeftAxesItemTemplate();

            OnAxesChanged?.Invoke();
        }

        private void createMultipleYAxesForEachGraph()
        {
            YAxisList.Clear();

            sciChart.YAxes.Clear();

            sciChart.YAxes.Add(createMaskAxis());

            for (int cnt = 0; cnt < graphViewer.graphInfoList.Count; cnt++)
            {
                // The first graph's axis keeps the same ID as the shared single axis. With three
                // graphs the IDs are DefaultYAxisID, YAxis1 and YAxis2.
                string currentYAxisID = "DefaultYAxisID";

                if (cnt > 0)
                {
                    currentYAxisID = "YAxis" + cnt.ToString();
                }

                var yAxis = createYAxis(currentYAxisID);

                sciChart.YAxes.Add(yAxis);
                YAxisList.Add(yAxis);

                graphViewer.graphInfoList[cnt].RenderableSeries.YAxisId = yAxis.Id; //	Connect the y-axis to a renderable series
            }
        }

        private void createSingleYAxisForAllGraphs()
        {
            // Create a single y-axis for all graphs
            if (YAxisList.Count != 1)
            {
                sciChart.YAxes.Clear();
                YAxisList.Clear();

                sciChart.YAxes.Add(createMaskAxis());

                var yAxis = createYAxis("DefaultYAxisID");

                sciChart.YAxes.Add(yAxis);
                YAxisList.Add(yAxis);
            }
            // Every series is rebound to the shared axis even when the axis is reused.
            graphViewer.graphInfoList.ForEach(aItem => aItem.RenderableSeries.YAxisId = YAxisList[0].Id);
        }

        private void prepareYAxisForStackMode()
        {
            for (int i = 0; i < YAxisList.Count; i++)
            {
                // Axes sit in even rows because the template puts spacer rows between them. Three
                // axes use rows 0, 2 and 4, with spacers in rows 1 and 3.
                YAxisList[i].SetValue(Grid.RowProperty, i * 2);
                YAxisList[i].Visibility = YAxesAreVisible ? Visibility.Visible : Visibility.Hidden;

                // The stroke colour is a struct copy, so changing its alpha only tints the axis
                // background. An alpha of 0x20 is 32 out of 255, about 12.5% opacity. The index
                // into graphInfoList is valid because Stack mode built exactly one axis per graph.
                var axisBackgroundColor = graphViewer.graphInfoList[i].RenderableSeries.Stroke;
                axisBackgroundColor.A = 0x20;
                YAxisList[i].Background = new SolidColorBrush(axisBackgroundColor);
            }
        }

        private void prepareYAxisForNonStackMode()
        {
            for (int cnt = 0; cnt < YAxisList.Count; cnt++)
            {
                YAxisList[cnt].SetValue(Grid.RowProperty, 0);

                if (cnt == 0)
                {
                    // Hidden keeps the axis's layout space, while the extra axes are Collapsed and
                    // take no space, yet they still scale their bound series.
                    YAxisList[cnt].Visibility = YAxesAreVisible ? Visibility.Visible : Visibility.Hidden;
                }
                else
                {
                    YAxisList[cnt].Visibility = Visibility.Collapsed;
                }
                YAxisList[cnt].Background = Brushes.Transparent;
            }
        }

        private void updateSciChartLeftAxesItemTemplate()
        {
            // The XAML always starts with one star row. In Stack mode each axis after the first
            // adds a 0.03* spacer row and a star row, so three axes give the rows *, 0.03*, *,
            // 0.03*, *.
            string modifiedItemsPanelTemplate = "<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
                "<Grid>" +
                    "<Grid.RowDefinitions>" +
                        "<RowDefinition Height = \"*\"/>";

            if (CurrentYAxisMode == YAxisMode.Stack)
            {
                for (int cnt = 1; cnt < YAxisList.Count; cnt++)
                {
                    modifiedItemsPanelTemplate += "<RowDefinition Height = \"0.03*\"/><RowDefinition Height = \"*\"/>";
                }
            }

            string width = "Auto";
            if (!YAxesAreVisible)
            {
                // A zero-width column hides every axis in the panel, including the mask.
                width = "0";     // not visible if width is set to 0
            }
            modifiedItemsPanelTemplate += "</Grid.RowDefinitions>" +
                    "<Grid.ColumnDefinitions>" +
                    "<ColumnDefinition Width = \"" + width + "\"/>" +
                    "</Grid.ColumnDefinitions>" +
                "</Grid>" +
            "</ItemsPanelTemplate>";

            // XamlReader.Parse needs the namespace declarations in the string itself to resolve
            // the WPF element names.
            var panelTemplate = (ItemsPanelTemplate)XamlReader.Parse(modifiedItemsPanelTemplate);

            sciChart.LeftAxesPanelTemplate = panelTemplate;
        }

        public bool YAxesAreVisible
        {
            get => yAxesAreVisible;
            set
            {
                // The equality check skips a full axis rebuild when the value is set to what it
                // already is.
                if (yAxesAreVisible != value)
                {
                    yAxesAreVisible = value;
                    PropChanged("YAxesAreVisible");

                    UpdateYAxes();
                }
            }
        }
        private bool yAxesAreVisible = true;


        public class CustomWaterfallNumericAxis : NumericAxis
        {
            public double Offset { get; set; }
            /// <summary>
            /// Shifts the axis position by Offset on top of SciChart's computed offset.
            /// </summary>
            public override double GetAxisOffset() => base.GetAxisOffset() + Offset;
        }

        private NumericAxis createYAxis(string aYAxisID)
        {
            var yAxis = new NumericAxis();
            yAxis.Id = aYAxisID;
            yAxis.AxisAlignment = AxisAlignment.Left;
            yAxis.TickLabelStyle = (Style)sciChart.FindResource("LeftAxisLabelStyle");
            // GrowBy pads the visible range by 1% of its span below and above the data.
            yAxis.GrowBy = new SciChart.Data.Model.DoubleRange(0.01, 0.01);

            // The title binds to YAxisTitle on whatever DataContext the axis inherits.
            var titleBinding = new Binding("YAxisTitle");
            yAxis.SetBinding(AxisCore.AxisTitleProperty, titleBinding);

            applyElvoTraCrosshairLabelTemplate(yAxis, sciChart);

            return yAxis;
        }

        /// <summary>
        /// SciChart internally only uniformed labels for all crosshair labels from the whole sciChart
        /// This code segment applies a custom crosshair label style only to the axis instances defined in the GraphViewer
        /// </summary>
        private static void applyElvoTraCrosshairLabelTemplate(NumericAxis aAxis, SciChartSurface aSciChart)
        {
            CursorModifier.SetAxisLabelTemplate(aAxis, (DataTemplate)aSciChart.FindResource("CursorAxisLabelTemplate"));
            CursorModifier.SetAxisLabelContainerStyle(aAxis, (Style)aSciChart.FindResource("CursorAxisLabelContainerStyle"));
        }

        private static NumericAxis createMaskAxis()
        {
            // The mask axis is always auto-ranged and never shown; each rebuild puts it first
            // under the fixed YAxisMaskID.
            var yAxis = new NumericAxis();
            yAxis.Visibility = Visibility.Collapsed;
            yAxis.AutoRange = AutoRange.Always;
            yAxis.Id = YAxisMaskID;

            return yAxis;
        }

    }
}
