namespace ElvoTra.Base
{
    /// <summary>
    /// Linear mappings of a value from one range onto another. Values outside the source range
    /// are extrapolated, not clamped.
    /// </summary>
    public static class ValueMapping
    {
        public static double MapValueInRange(double aValue, DoubleRange aFrom, DoubleRange aTo)
        {
            return MapValueInRangeKeepSign(aValue, aFrom.Min, aFrom.Max, aTo.Min, aTo.Max);
        }

        /// <summary>
        /// A source or target range may run downwards (min above max); the direction is kept.
        /// </summary>
        public static double MapValueInRangeKeepSign(double aValue, double aFromMin, double aFromMax, double aToMin, double aToMax)
        {
            return aToMin + (aValue - aFromMin) / (aFromMax - aFromMin) * (aToMax - aToMin);
        }

        /// <summary>
        /// 0 % gives -1, 50 % gives 0 and 100 % gives +1.
        /// </summary>
        public static double MapPercentageToMinusOnePlusOne(double aPercentage)
        {
            return aPercentage / 50.0 - 1.0;
        }
    }
}
