using System;

namespace ElvoTra.Base
{
    /// <summary>
    /// A closed range of doubles; Min is not forced below Max.
    /// </summary>
    public class DoubleRange : IEquatable<DoubleRange>
    {
        public DoubleRange(double aMin, double aMax)
        {
            Min = aMin;
            Max = aMax;
        }

        public double Min { get; }
        public double Max { get; }

        public double Diff => Max - Min;

        public bool IsValueInRange(double aValue) => aValue >= Min && aValue <= Max;

        /// <summary>
        /// True when the ranges share more than a border point.
        /// </summary>
        public bool Overlaps(DoubleRange aOther) => Min < aOther.Max && aOther.Min < Max;

        public bool OverlapsOrTouches(DoubleRange aOther) => Min <= aOther.Max && aOther.Min <= Max;

        /// <summary>
        /// True when aOther lies completely inside this range, borders included.
        /// </summary>
        public bool Includes(DoubleRange aOther) => Min <= aOther.Min && aOther.Max <= Max;

        /// <summary>
        /// True when aOther lies inside this range and leaves a gap on both sides.
        /// </summary>
        public bool IncludesWithGaps(DoubleRange aOther) => Min < aOther.Min && aOther.Max < Max;

        public bool Equals(DoubleRange aOther) => aOther is not null && Min.Equals(aOther.Min) && Max.Equals(aOther.Max);
        public override bool Equals(object aObj) => Equals(aObj as DoubleRange);
        public override int GetHashCode() => Min.GetHashCode() * 397 ^ Max.GetHashCode();
        public static bool operator ==(DoubleRange a, DoubleRange b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(DoubleRange a, DoubleRange b) => !(a == b);

        public override string ToString() => $"[{Min.ToStringInvariant()}, {Max.ToStringInvariant()}]";
    }
}
