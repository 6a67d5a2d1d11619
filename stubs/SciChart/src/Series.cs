// Stand-in for SciChart (the WPF chart library is a renderer and is not served): renderable series
// and annotations hold their settings and data series; nothing is drawn.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        bool AntiAliasing { get; set; }
        IDataSeries DataSeries { get; set; }
        string YAxisId { get; set; }
        IRange GetYRange(IRange xRange);
    }

    public abstract class BaseRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public bool AntiAliasing { get; set; } = true;
        public IDataSeries DataSeries { get; set; }
        public string YAxisId { get; set; } = "DefaultAxisId";
        /// <summary>
        /// SciChart declares Stroke and StrokeThickness as dependency properties, but here they are
        /// plain CLR properties, so a XAML Binding on them, which works with SciChart, fails
        /// against this class.
        /// </summary>
        public int StrokeThickness { get; set; } = 1;
        public Color Stroke { get; set; }

        /// <summary>The Y range of the points whose X lies in xRange; undefined (NaN) when there are none.</summary>
        public IRange GetYRange(IRange xRange)
        {
            double min = double.NaN, max = double.NaN;
            if (DataSeries is IXyValues values && xRange is DoubleRange x)
            {
                var ys = values.XAsDouble.Zip(values.YAsDouble, (xv, yv) => (xv, yv)).Where(p => p.xv >= x.Min && p.xv <= x.Max).Select(p => p.yv).ToArray();
                if (ys.Length > 0) { min = ys.Min(); max = ys.Max(); }
            }
            return new DoubleRange(min, max);
        }
    }

    public class FastLineRenderableSeries : BaseRenderableSeries
    {
        public double[] StrokeDashArray { get; set; }
    }

    public class FastMountainRenderableSeries : BaseRenderableSeries
    {
        public Brush Fill { get; set; }
        public bool IsDigitalLine { get; set; }
    }

    public class XyScatterRenderableSeries : BaseRenderableSeries
    {
        public BasePointMarker PointMarker { get; set; }
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    public abstract class BasePointMarker
    {
        public Color Fill { get; set; }
        public Color Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class EllipsePointMarker : BasePointMarker
    {
    }
}

namespace SciChart.Charting.Visuals.Annotations
{
    public interface IAnnotation
    {
    }

    public class AnnotationCollection : ObservableCollection<IAnnotation>
    {
    }

    public abstract class AnnotationBase : Control, IAnnotation
    {
        public IComparable X1 { get; set; }
    }

    public class VerticalLineAnnotation : AnnotationBase
    {
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }
}
