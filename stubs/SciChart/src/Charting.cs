// Stand-in for SciChart (the WPF chart library is a renderer and is not served): the surface, axes,
// series, modifiers and annotations that the suite uses, as plain WPF elements that hold their
// settings. Nothing is drawn.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace SciChart.Charting
{
    public enum RangeMode { None, ZoomToFit }
    public enum ExecuteOn { MouseLeftButton, MouseRightButton, MouseMiddleButton }
    public enum ClipMode { None, StretchAtExtents, ClipAtMin, ClipAtMax, ClipAtExtents }
    public enum XyDirection { XDirection, YDirection, XYDirection }
}

namespace SciChart.Charting.Visuals
{
    public enum RenderPriority { Immediate, Normal, Low, Manual }

    public interface IHitTestable
    {
        Point TranslatePoint(Point point, IHitTestable relativeTo);
    }

    public interface ISciChartSurface
    {
        IHitTestable RootGrid { get; }
    }

    public class SciChartSurfaceBase : Control, ISciChartSurface
    {
        public RenderPriority RenderPriority { get; set; }
        public IChartModifierSurface ModifierSurface { get; } = new ChartModifierSurface();
        public IHitTestable RootGrid { get; } = new HitTestableGrid();

        /// <summary>
        /// Both methods are empty because nothing is rendered. In SciChart, InvalidateElement asks
        /// the surface to redraw.
        /// </summary>
        public void OnLoad() { }
        public void InvalidateElement() { }

        /// <summary>Nothing is drawn: the bitmap has the surface's size and stays empty.</summary>
        public BitmapSource ExportToBitmapSource()
        {
            int width = Math.Max(1, (int)ActualWidth), height = Math.Max(1, (int)ActualHeight);
            return new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        }
    }

    public class SciChartSurface : SciChartSurfaceBase
    {
        public SciChartSurface()
        {
            XAxes.CollectionChanged += (s, e) => { if (XAxes.Count > 0) xAxis = XAxes[0]; };
            YAxes.CollectionChanged += (s, e) => { if (YAxes.Count > 0) yAxis = YAxes[0]; };
        }

        private IAxis xAxis, yAxis;

        /// <summary>
        /// The key is ignored here, whereas SciChart checks the license key it is given.
        /// </summary>
        public static void SetRuntimeLicenseKey(string key) { }

        public IAxis XAxis
        {
            get => xAxis;
            set { XAxes.Clear(); if (value != null) XAxes.Add(value); }
        }

        public IAxis YAxis
        {
            get => yAxis;
            set { YAxes.Clear(); if (value != null) YAxes.Add(value); }
        }

        public AxisCollection XAxes { get; } = new AxisCollection();
        public AxisCollection YAxes { get; } = new AxisCollection();
        public ObservableCollection<IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<IRenderableSeries>();
        public AnnotationCollection Annotations { get; } = new AnnotationCollection();
        public IChartModifier ChartModifier { get; set; }
        public IViewportManager ViewportManager { get; set; }
        public ItemsPanelTemplate LeftAxesPanelTemplate { get; set; }
    }

    public class SciChartPieSurface : Control
    {
    }

    public interface IPieSegmentViewModel
    {
        string Name { get; set; }
        double Value { get; set; }
        Brush Fill { get; set; }
        bool IsSelected { get; set; }
    }

    public class PieSegmentItem : IPieSegmentViewModel
    {
        public string Name { get; set; }
        public double Value { get; set; }
        public Brush Fill { get; set; }
        public bool IsSelected { get; set; }
    }

    internal class HitTestableGrid : Grid, IHitTestable
    {
        public Point TranslatePoint(Point point, IHitTestable relativeTo) => point;
    }

    internal class ChartModifierSurface : Canvas, IChartModifierSurface
    {
    }
}

namespace SciChart.Charting.Visuals.Events
{
    public class VisibleRangeChangedEventArgs : EventArgs
    {
        public VisibleRangeChangedEventArgs(IRange oldRange, IRange newRange) { OldVisibleRange = oldRange; NewVisibleRange = newRange; }
        public IRange OldVisibleRange { get; }
        public IRange NewVisibleRange { get; }
    }
}

namespace SciChart.Charting.ViewportManagers
{
    public interface IViewportManager
    {
    }

    public class DefaultViewportManager : IViewportManager
    {
    }
}

namespace SciChart.Charting.Numerics.CoordinateCalculators
{
    public interface ICoordinateCalculator<T>
    {
        T GetDataValue(double pixelCoordinate);
    }
}

namespace SciChart.Charting.Common.MarkupExtensions
{
    public class EffectManager
    {
        public static EffectManager Instance { get; } = new EffectManager();
        public bool EnableDropShadows { get; set; }
    }
}

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>Holds the namespace that the suite imports; the suite uses none of its types.</summary>
    public interface IChartSeriesViewModel
    {
    }
}

namespace SciChart.Core.Extensions
{
    /// <summary>Holds the namespace that the suite imports; the suite uses none of its members.</summary>
    public static class EnumerableExtensions
    {
    }
}
