// Stand-in for SciChart (the WPF chart library is a renderer and is not served): axes keep their
// visible range and settings; the coordinate calculator maps pixels linearly over the axis width.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    public enum AxisAlignment { Default, Left, Right, Top, Bottom }
    public enum AutoRange { Once, Always, Never }

    public class AxisInfo
    {
        public IComparable DataValue { get; set; }
    }

    public interface IAxis : IHitTestable
    {
        string Id { get; set; }
        IRange VisibleRange { get; set; }
        void AnimateVisibleRangeTo(IRange range, TimeSpan duration, Action onCompleted);
        ICoordinateCalculator<double> GetCurrentCoordinateCalculator();
        AxisInfo HitTest(Point point);
    }

    public class AxisCollection : ObservableCollection<IAxis>
    {
    }

    public abstract class AxisCore : Control, IAxis
    {
        public static readonly DependencyProperty AxisTitleProperty = DependencyProperty.Register(
            "AxisTitle", typeof(string), typeof(AxisCore), new PropertyMetadata(null));

        private IRange visibleRange;

        public string Id { get; set; } = "DefaultAxisId";
        public AxisAlignment AxisAlignment { get; set; }
        public AutoRange AutoRange { get; set; }
        public IRange GrowBy { get; set; }
        public Style TickLabelStyle { get; set; }
        public Style MajorTickLineStyle { get; set; }
        public double TitleFontSize { get; set; }

        public string AxisTitle
        {
            get => (string)GetValue(AxisTitleProperty);
            set => SetValue(AxisTitleProperty, value);
        }

        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        public IRange VisibleRange
        {
            get => visibleRange;
            set
            {
                var old = visibleRange;
                visibleRange = value;
                VisibleRangeChanged?.Invoke(this, new VisibleRangeChangedEventArgs(old, value));
            }
        }

        /// <summary>No animation: the range is set at once.</summary>
        public void AnimateVisibleRangeTo(IRange range, TimeSpan duration, Action onCompleted)
        {
            VisibleRange = range;
            onCompleted?.Invoke();
        }

        public virtual double GetAxisOffset() => 0;

        public ICoordinateCalculator<double> GetCurrentCoordinateCalculator() => new LinearCalculator(this);

        public AxisInfo HitTest(Point point) => new AxisInfo { DataValue = GetCurrentCoordinateCalculator().GetDataValue(point.X) };

        /// <summary>
        /// Gives the point back unchanged. SciChart converts it into the other element's
        /// coordinates.
        /// </summary>
        public Point TranslatePoint(Point point, IHitTestable relativeTo) => point;

        private class LinearCalculator : ICoordinateCalculator<double>
        {
            private readonly AxisCore axis;
            public LinearCalculator(AxisCore anAxis) { axis = anAxis; }

            public double GetDataValue(double pixelCoordinate)
            {
                var range = axis.VisibleRange as DoubleRange ?? new DoubleRange(0, 10);
                // Y axes also use the width here, and no axis is flipped. In SciChart a vertical
                // axis spans its height, with the range's maximum at the top. For example, with
                // range 0..10 and width 200, pixel 50 gives 0 + 50 / 200 * 10 = 2.5.
                double width = axis.ActualWidth > 0 ? axis.ActualWidth : 1;
                return range.Min + pixelCoordinate / width * range.Diff;
            }
        }
    }

    public class AxisBase : AxisCore
    {
    }

    public class NumericAxis : AxisBase
    {
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    public class NumericLabelProvider
    {
        public virtual string FormatLabel(IComparable dataValue) => dataValue?.ToString();
        public virtual string FormatCursorLabel(IComparable dataValue) => dataValue?.ToString();
    }
}
