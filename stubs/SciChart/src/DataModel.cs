// Stand-in for SciChart (the WPF chart library is a renderer and is not served): the data types
// that the suite uses. Data series keep their points so that view models work; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.ChartModifiers")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.RenderableSeries")]
[assembly: System.Windows.Markup.XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Annotations")]

namespace SciChart.Data.Model
{
    public interface IRange : ICloneable
    {
        IComparable Min { get; set; }
        IComparable Max { get; set; }
        bool IsDefined { get; }
    }

    public class DoubleRange : IRange
    {
        public DoubleRange() { }
        public DoubleRange(double min, double max) { Min = min; Max = max; }

        public double Min { get; set; }
        public double Max { get; set; }
        public double Diff => Max - Min;
        public bool IsDefined => !double.IsNaN(Min) && !double.IsNaN(Max) && !double.IsInfinity(Min) && !double.IsInfinity(Max) && Min <= Max;

        IComparable IRange.Min { get => Min; set => Min = Convert.ToDouble(value); }
        IComparable IRange.Max { get => Max; set => Max = Convert.ToDouble(value); }

        public DoubleRange SetMinMax(double min, double max) { Min = min; Max = max; return this; }
        public object Clone() => new DoubleRange(Min, Max);
        public override bool Equals(object obj) => obj is DoubleRange other && other.Min == Min && other.Max == Max;
        public override int GetHashCode() => Min.GetHashCode() ^ Max.GetHashCode();
        public override string ToString() => $"{Min} .. {Max}";
    }
}

namespace SciChart.Charting.Model.DataSeries
{
    public interface IDataSeries
    {
        string SeriesName { get; set; }
        int Count { get; }
        bool HasValues { get; }
        IComparable XMin { get; }
        IComparable XMax { get; }
    }

    /// <summary>The points as doubles, for Y ranges of the renderable series.</summary>
    public interface IXyValues
    {
        IEnumerable<double> XAsDouble { get; }
        IEnumerable<double> YAsDouble { get; }
    }

    /// <summary>Keeps its points in lists; unsorted data is refused unless AcceptsUnsortedData is set.</summary>
    public class XyDataSeries<TX, TY> : IDataSeries, IXyValues
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> xValues = new List<TX>();
        private readonly List<TY> yValues = new List<TY>();

        public bool AcceptsUnsortedData { get; set; }
        public string SeriesName { get; set; }
        public IList<TX> XValues => xValues;
        public IList<TY> YValues => yValues;
        public int Count => xValues.Count;
        public bool HasValues => xValues.Count > 0;
        public IComparable XMin => xValues.Count == 0 ? null : (IComparable)xValues.Min();
        public IComparable XMax => xValues.Count == 0 ? null : (IComparable)xValues.Max();

        IEnumerable<double> IXyValues.XAsDouble => xValues.Select(x => Convert.ToDouble(x));
        IEnumerable<double> IXyValues.YAsDouble => yValues.Select(y => Convert.ToDouble(y));

        public void Append(TX x, TY y)
        {
            if (!AcceptsUnsortedData && xValues.Count > 0 && x.CompareTo(xValues[xValues.Count - 1]) < 0)
                throw new InvalidOperationException("Data appended to a series must be sorted in X unless AcceptsUnsortedData is set.");
            xValues.Add(x);
            yValues.Add(y);
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            var xs = x.ToArray();
            var ys = y.ToArray();
            if (xs.Length != ys.Length)
                throw new InvalidOperationException("X and Y must have the same length.");
            for (int i = 0; i < xs.Length; i++)
                Append(xs[i], ys[i]);
        }

        public void Clear()
        {
            xValues.Clear();
            yValues.Clear();
        }

        /// <summary>Nothing is drawn, so there is no surface to redraw.</summary>
        public void InvalidateParentSurface(SciChart.Charting.RangeMode rangeMode) { }
    }
}
