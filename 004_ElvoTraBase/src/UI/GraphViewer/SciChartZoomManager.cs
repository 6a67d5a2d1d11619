/*
 * Computes and applies zoom ranges for the graph viewer's SciChart surface. X zooms derive a range
 * from the extents of the surface's data series, optionally excluding mask series and widened by a
 * configured minimum range, and apply it to every X axis. Y zooms take, for each Y axis, the union
 * of the Y extents of the series bound to it within a given X range, add a small padding and apply
 * the result. AutoZoomXY chains the two so Y fits the X range just chosen, and ZoomIntoPeak does
 * the same around the pointer.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ChartDoubleRange = SciChart.Data.Model.DoubleRange;

namespace ElvoTra.Base.UI.GraphViewer
{
    public class SciChartZoomManager : DefaultViewportManager
    {
        readonly SciChartSurface sciChart;
        readonly GraphViewerView graphViewer;

        public SciChartZoomManager(SciChartSurface aSciChart, GraphViewerView aGraphViewer)
        {
            this.sciChart     = aSciChart;
            this.graphViewer  = aGraphViewer;
        }

        ChartDoubleRange getVisibleXRangeOrDefault()
        {
            // Falls back to 0..10 when the axis has no visible range yet, so callers always get a
            // usable range.
            return (ChartDoubleRange)graphViewer.visibleXAxis.VisibleRange ?? new ChartDoubleRange(0, 10);
        }

        public DoubleRange VisibleXRange
        {
            get
            {
                var visibleXRange = getVisibleXRangeOrDefault();
                return new DoubleRange(visibleXRange.Min, visibleXRange.Max);
            }
        }

        static DoubleRange doubleRangeToMinMax(ChartDoubleRange aXRange)
        {
            return new DoubleRange(aXRange.Min, aXRange.Max);
        }

        ChartDoubleRange getMaxYRangeForYAxisOrNull(string aYAxisID, ChartDoubleRange aXRange)
        {
            // Only series whose renderer is bound to this Y axis id contribute.
            List<SciChartSeriesAndDisplaySpectrum> infosForYAxis = graphViewer.graphInfoList.Where(aInfo => aInfo.RenderableSeries.YAxisId == aYAxisID).ToList();

            ChartDoubleRange maxRange = null;

            foreach (SciChartSeriesAndDisplaySpectrum info in infosForYAxis)
            {
                if (info.RenderableSeries.DataSeries.Count == 0) continue;

                ChartDoubleRange individualRange = null;

                // optimized version, should at least speed up fft datasets (especially rayleigh)
                if (info.RenderableSeries.DataSeries is XyDataSeries<double, float> xyDataSeries)
                {
                    // Fast path for float-valued series such as those built by
                    // SciChartSeriesAndDisplaySpectrum. It scans the data directly and can also
                    // skip the view model's IgnoreZoomYRange. If it finds no point, the library's
                    // GetYRange is tried instead.
                    DoubleRange xyRange = getYRangeOrNull(xyDataSeries.XValues, xyDataSeries.YValues, doubleRangeToMinMax(aXRange), graphViewer.GraphViewerVMOrNull?.IgnoreZoomYRange );
                    if (xyRange != null)
                    {
                        individualRange = new ChartDoubleRange(xyRange.Min, xyRange.Max);
                    }
                }

                if (individualRange == null)
                {
                    individualRange = (ChartDoubleRange)info.RenderableSeries.GetYRange(aXRange);
                    if (!individualRange.IsDefined)
                    {
                        individualRange = null;
                    }
                }

                // The result is a union: the first defined range is taken and later ones only
                // widen it. Series with no points or no defined range leave it untouched, so null
                // means no series on this axis had data.
                if (maxRange == null)
                {
                    maxRange = individualRange; // first
                }
                else if (individualRange != null)
                {
                    if (maxRange.Min > individualRange.Min) maxRange.Min = individualRange.Min;
                    if (maxRange.Max < individualRange.Max) maxRange.Max = individualRange.Max;
                }
            }
            return maxRange;
        }

        /// <summary>
        /// Scans aXData and aYData by the same index, so both need at least aYData.Count entries. A
        /// point counts if its X lies inside the X range and outside the ignore range, bounds
        /// inclusive in both tests; a null range disables its test. Example: X 1,2,3 with Y 5,9,2,
        /// X range 1..2 and no ignore range give 5..9. If no point counts, the result is null.
        /// </summary>
        static DoubleRange getYRangeOrNull(IList<double> aXData, IList<float> aYData, DoubleRange aXRangeOrNull, DoubleRange aIgnoreRangeOrNull)
        {
            float? minValue = null;
            float? maxValue = null;
            for (int i = 0, count = aYData.Count; i < count; i++)
            {
                double x     = aXData[i];
                float  value = aYData[i];

                bool outsideIgnoreRange = aIgnoreRangeOrNull == null || x < aIgnoreRangeOrNull.Min || x > aIgnoreRangeOrNull.Max;
                bool insideXRange       = aXRangeOrNull == null || (x >= aXRangeOrNull.Min && x <= aXRangeOrNull.Max);

                if (outsideIgnoreRange && insideXRange)
                {
                    if (minValue == null || value < minValue)
                    {
                        minValue = value;
                    }
                    if (maxValue == null || value > maxValue)
                    {
                        maxValue = value;
                    }
                }
            }

            if (minValue == null || maxValue == null)
            {
                return null;
            }

            return new DoubleRange(minValue.Value, maxValue.Value);
        }

        public void AutoZoomYAxes(bool useAnimation, ChartDoubleRange aXRange = null)
        {
            if (aXRange == null)
            {
                aXRange = getVisibleXRangeOrDefault();
            }
            
            // Counts axes in YAxes order, skipped ones included, because stack mode decides
            // padding by position.
            int yaxisCounter = 0;
            foreach (IAxis yAxis in sciChart.YAxes)
            {
                ChartDoubleRange maxRange = getMaxYRangeForYAxisOrNull(yAxis.Id, aXRange);

                if (maxRange == null)
                {
                    yaxisCounter++;
                    continue;
                }

                // Outside stack mode both ends are padded. In stack mode, the lower end is padded
                // only on the last axis and the upper end only on the axis at index 1.
                bool applyPaddingAtMinBorder = (graphViewer.YAxes.CurrentYAxisMode != YAxisMode.Stack) || (yaxisCounter == sciChart.YAxes.Count - 1);
                bool applyPaddingAtMaxBorder = (graphViewer.YAxes.CurrentYAxisMode != YAxisMode.Stack) || (yaxisCounter == 1);


                // Padding is one percent of the data span. Example: a span of 0..200 gives 2. In
                // stack mode with three axes, the last axis gets 2 × 2 × 2 = 8 below, so its range
                // starts at -8.
                double defaultPadding = maxRange.Diff / 100.0;
                double stackPadding   = defaultPadding;

                if (graphViewer.YAxes.CurrentYAxisMode == YAxisMode.Stack && yaxisCounter == sciChart.YAxes.Count - 1)
                {
                    stackPadding *= 2 * (sciChart.YAxes.Count - 1);
                }

                if (applyPaddingAtMinBorder)
                {
                    maxRange.Min = maxRange.Min - stackPadding;
                }

                if (applyPaddingAtMaxBorder)
                {
                    maxRange.Max = maxRange.Max + defaultPadding;
                }

                if (useAnimation)
                {
                    yAxis.AnimateVisibleRangeTo(maxRange, TimeSpan.FromMilliseconds(100), null);
                }
                else
                {
                    yAxis.VisibleRange = maxRange;
                }

                yaxisCounter++;
            }
        }
        
        /// <summary>
        /// Takes the smallest and largest X over all series that have values. Series whose data are
        /// XyDataSeries&lt;double, int&gt; are treated as masks and skipped unless
        /// ConsiderMaskOnZoomChanged is set. When no series counts and no minimum range is
        /// configured, the result is 0..0.
        /// </summary>
        public ChartDoubleRange GetXRangeWithOrWithoutMasks()
        {
            double min  = 0;
            double max  = 0;
            bool first  = true;

            for (int i = 0; i < sciChart.RenderableSeries.Count; i++)
            {
                IRenderableSeries series = sciChart.RenderableSeries[i];

                XyDataSeries<double, int> maskSeries = series.DataSeries as XyDataSeries<double, int>;
                bool considerMaskSeries = graphViewer.GraphViewerVMOrNull?.ConsiderMaskOnZoomChanged ?? false;
                bool ignoreMaskSeries   = maskSeries != null && !considerMaskSeries;

                if (series.DataSeries == null | ignoreMaskSeries || !series.DataSeries.HasValues)
                {
                    continue;
                }

                double localMin = Convert.ToDouble(series.DataSeries.XMin);
                double localMax = Convert.ToDouble(series.DataSeries.XMax);

                double lowestX  = Math.Min(localMin, localMax);

                // With HideRayleigh set, a series' lower bound is raised to at least 50, so data
                // from 0 to 400 contributes 50..400.
                if (graphViewer.GraphViewerVMOrNull?.HideRayleigh ?? false)
                {
                    lowestX = Math.Max(50, lowestX);
                }

                double highestX = Math.Max(localMin, localMax);

                if (first || lowestX < min)
                {
                    min = lowestX;
                }

                if (first || highestX > max)
                {
                    max = highestX;
                }

                first = false;
            }

            DoubleRange minZoomLimit = graphViewer.GraphViewerVMOrNull?.XAxisMinimumZoomRange;
            // The configured minimum zoom range is merged in, so the result always covers it.
            if (minZoomLimit != null)
            {
                min = Math.Min(min, minZoomLimit.Min);
                max = Math.Max(max, minZoomLimit.Max);
            }

            return new ChartDoubleRange(min, max);
        }

        private void zoomXToRange(ChartDoubleRange aNewXRange, bool useAnimation)
        {
            sciChart.XAxes.ForEach(x =>
            {
                if (useAnimation)
                {
                    x.AnimateVisibleRangeTo(aNewXRange, TimeSpan.FromMilliseconds(100), null);
                }
                else
                {
                    x.VisibleRange = aNewXRange;
                }
            });
        }

        public ChartDoubleRange AutoZoomX(bool useAnimation = true)
        {
            var xRange = GetXRangeWithOrWithoutMasks();

            // A zero-width range, such as 0..0 when nothing counted, leaves the axes untouched. It
            // returns a copy of the current range, or 0..10 if there is none.
            if (xRange.Min == xRange.Max)
            {
                // do not change the visible range, e.g. there are no series without masks
                if (sciChart.XAxis.VisibleRange != null)
                {
                    return (ChartDoubleRange)sciChart.XAxis.VisibleRange.Clone();
                }
                else
                {
                    return new ChartDoubleRange(0, 10);
                }
            }

            zoomXToRange(xRange, useAnimation);

            return xRange;
        }

        public ChartDoubleRange ZoomOutOnlyX(bool useAnimation = true)
        {
            var newXRange = GetXRangeWithOrWithoutMasks();

            // min and max of current range shall not change, onyl increase the range
            var visibleXRange = getVisibleXRangeOrDefault();
            // Takes the union of the data range and the current view, so the view only grows.
            // Example: a view of 10..20 and data of 0..15 give 0..20.
            newXRange.SetMinMax(Math.Min(newXRange.Min, visibleXRange.Min), Math.Max(newXRange.Max, visibleXRange.Max));

            if (newXRange.Equals(visibleXRange))
            {
                // do not change the visible range in case nothing changes
                return visibleXRange;
            }

            zoomXToRange(newXRange, useAnimation);
            
            return newXRange;
        }

        public void AutoZoomY(bool useAnimation = true)
        {
            AutoZoomYAxes(useAnimation);
        }

        public void AutoZoomXY(bool useAnimation = true)
        {
            // Y is fitted to the range AutoZoomX returns, which is the current range when it
            // declined to zoom.
            ChartDoubleRange newXRange = AutoZoomX(useAnimation);
            AutoZoomYAxes(useAnimation, newXRange);
        }

        public void ZoomIntoPeak()
        {
            ICoordinateCalculator<double> v = sciChart.XAxis.GetCurrentCoordinateCalculator();
            // Reads the pointer position relative to the modifier surface and converts it to an X
            // data value with the axis's current coordinate calculator.
            var mousePos = Mouse.GetPosition((IInputElement)((sciChart as SciChartSurfaceBase).ModifierSurface as UIElement));
            double x = v.GetDataValue(mousePos.X);

            var normalXRange = getVisibleXRangeOrDefault();
            // The new window spans a fifth of the current width, centred on the pointer. A view of
            // 0..100 with the pointer at 40 gives 30..50, animated over 300 ms.
            double add = normalXRange.Diff / 10.0;

            ChartDoubleRange newXRange = new ChartDoubleRange(x - add, x + add);

            foreach (IAxis xAxis in sciChart.XAxes)
            {
                xAxis.AnimateVisibleRangeTo(newXRange, TimeSpan.FromMilliseconds(300), null);
            }

            // Y is fitted to the target X range rather than to the axis's current one.
            AutoZoomYAxes(true, newXRange);
        }

        public void ZoomX(DoubleRange aRange)
        {
            sciChart.XAxes.ForEach(x => x.VisibleRange = new ChartDoubleRange(aRange.Min, aRange.Max));
        }

        public void ZoomYMin(double aValue)
        {
            // Only the lower bound changes, and axes without a visible range are left as they are.
            sciChart.YAxes.ForEach(x => { if (x.VisibleRange != null) { x.VisibleRange.Min = aValue; } });
        }
    }
}
