/*
 * Static numeric helpers for power-of-two sizing, leading-digit rounding and clamped
 * double-to-float conversion.
 */
using System;

namespace ElvoTra.Base
{
    public static class MathBasics
    {
        /// <summary>
        /// Returns the smallest power of two that is greater than maxSize, using integer shifts.
        /// </summary>
        public static int NextPower2(int maxSize)
        {
            // Counts the bits of maxSize: 5 takes three shifts and gives 8, 8 takes four and gives
            // 16, and zero or negative input gives 1.
            var sizeExponent = 0;
            while (maxSize > 0)
            {
                maxSize >>= 1;
                sizeExponent++;
            }
            return (int)Math.Pow(2, sizeExponent);
        }

        /// <summary>
        /// Keeps the leading digit of a non-negative number and zeroes the rest: 4721 gives 4*10^3
        /// = 4000, or 5000 with a strategy returning digit+1.
        /// </summary>
        public static int GetMostSignificantDigitAlignedValue(int aNumber, Func<int, int> aAlignmentStrategy = null)
        {
            var tValCount = aNumber.ToString();
            if (tValCount.Length < 1)
            {
                return 0;
            }
            var tMostSignificantDigit = int.Parse(tValCount[0].ToString());
            if (aAlignmentStrategy != null)
            {
                tMostSignificantDigit = aAlignmentStrategy(tMostSignificantDigit);
            }
            return tMostSignificantDigit * (int)Math.Pow(10, tValCount.Length - 1);
        }

        /// <summary>
        /// Clamps to the float range and keeps tiny nonzero values nonzero with their sign as plus
        /// or minus float.Epsilon; an exact zero stays 0.
        /// </summary>
        public static float SafeDoubleToFloat(this double Value)
        {
            if (Value > float.MaxValue)
            {
                return float.MaxValue;
            }

            if (Value < float.MinValue)
            {
                return float.MinValue;
            }

            if (Math.Abs(Value) < float.Epsilon)
            {
                if (Value > 0)
                {
                    return float.Epsilon;
                }

                if (Value < 0)
                {
                    return -float.Epsilon;
                }
            }

            return (float)Value;
        }

		/// <summary>
		/// Example: 1234 at 5 percent gives a step of 61.7 truncated to 60, and ceiling(1234/60) =
		/// 21 steps gives 1260.
		/// </summary>
		public static double RoundToPercentCeiling(double aValue, double aPercent)
		{
		    var tQuantizationStepSize = TruncateToMostSignificantDigit(aValue * aPercent / 100);
		    return Math.Ceiling(aValue / tQuantizationStepSize) * tQuantizationStepSize;
		}

		/// <summary>
		/// Ignores the negative sign.
		/// </summary>
		public static double TruncateToMostSignificantDigit(double aValue)
		{
			//is value is zero or smaller than 1e-30
			if (Math.Abs(aValue) < 1e-30)
			{
				return 0;
			}

			// The int cast truncates toward zero, so 0.0347 gets base 0.1 and digit 0.347; the
			// loop shifts this to 3.47 with base 0.01, giving 0.03. The sign factor keeps the
			// sign, so -347 gives -300.
			var tBase = Math.Pow(10, (int)(Math.Log10(Math.Abs(aValue))));
			var tFirstDigit = Math.Abs(aValue) / tBase;
			while (tFirstDigit < 1)
			{
				tFirstDigit = tFirstDigit * 10;
				tBase = tBase / 10;
			}
			return (aValue / Math.Abs(aValue) * ((int)(tFirstDigit)) * tBase);
		}
	}
}
