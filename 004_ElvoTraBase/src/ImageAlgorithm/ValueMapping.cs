using System;
using System.Collections.Generic;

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
        /// The value at a fractional index, linear between the two neighbours; beyond the ends it
        /// is extrapolated from the first or last two values (e.g. a pixel to its wavelength).
        /// </summary>
        public static double MapArrayValueFromIndex(IReadOnlyList<double> aArray, double aIndex)
        {
            int i = (int)Math.Max(0, Math.Min(aArray.Count - 2, Math.Floor(aIndex)));
            return MapValueInRangeKeepSign(aIndex, i, i + 1, aArray[i], aArray[i + 1]);
        }

        /// <summary>
        /// The fractional index of a value in a rising or falling array, the inverse of
        /// MapArrayValueFromIndex (e.g. a wavelength to its pixel).
        /// </summary>
        public static double MapArrayIndexFromValue(IReadOnlyList<double> aArray, double aValue)
        {
            bool rising = aArray[aArray.Count - 1] >= aArray[0];
            int i = 0;
            while (i < aArray.Count - 2 && (rising ? aArray[i + 1] < aValue : aArray[i + 1] > aValue))
                i++;
            return MapValueInRangeKeepSign(aValue, aArray[i], aArray[i + 1], i, i + 1);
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
