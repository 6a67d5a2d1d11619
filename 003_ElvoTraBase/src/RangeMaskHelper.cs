/*
 * Links RangeMask to sampled data arrays and to a text form of the mask. GenerateMaskArray maps
 * each value range onto the sample indices of a linear axis and gives one flag per sample;
 * ShrinkArrayUsingMask then keeps only the flagged samples. RangeMaskToMaskString and
 * MaskStringToRangeMask write and read "min;max;min;max" text.
 * CheckMaskStringAndShowInfoDialogIfWrong runs user text through the parser and reports format
 * errors in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base
{
    public static class RangeMaskHelper
    {
        /// <summary>
        /// The index span is inclusive: Diff counts both ends, so indices 5 to 15 are 11 pixels.
        /// </summary>
        private class PixelRange
        {
            public PixelRange(int aFirstPixel, int aLastPixel)
            {
                FirstPixel = aFirstPixel;
                LastPixel = aLastPixel;
            }

            public int FirstPixel { get; }
            public int LastPixel { get; }
            public int Diff => LastPixel - FirstPixel + 1;
        }

        public static bool[] GenerateMaskArray(LinearStepsTransformation aTransformation, int aNumValues, RangeMask aMask)
        {
            var lFirstScale = aTransformation.StartX;
            // StartX cancels out, leaving aNumValues * StepX, the axis width covered by the
            // samples.
            var lDiff = (aTransformation.StartX + (aNumValues * aTransformation.StepX)) - lFirstScale;

            var lPixelRanges = new List<PixelRange>();

            foreach (var lRectangle in aMask.Ranges)
            {
                // The index is (value - StartX) / StepX, truncated by the int cast; with StartX
                // 100, StepX 2 and 50 values, the range [110,130] maps to indices 5 to 15.
                int lFirstPixel = (int)((lRectangle.Min - lFirstScale) / lDiff * aNumValues);
                int lLastPixel = (int)((lRectangle.Max - lFirstScale) / lDiff * aNumValues);

                // Ranges lying entirely beyond either end are skipped; ranges partly outside are
                // clipped to 0..aNumValues-1.
                if (lFirstPixel < aNumValues && lLastPixel >= 0)
                {
                    lFirstPixel = Math.Max(0, lFirstPixel);
                    lLastPixel = Math.Min(aNumValues - 1, lLastPixel);
                    lPixelRanges.Add(new PixelRange(lFirstPixel, lLastPixel));
                }
            }

            var lPixelsToUse = new bool[aNumValues];
            Array.Clear(lPixelsToUse, 0, aNumValues);

            foreach (var lRange in lPixelRanges)
            {
                for (int i = lRange.FirstPixel; i <= lRange.LastPixel; i++)
                {
                    lPixelsToUse[i] = true;
                }
            }

            return lPixelsToUse;
        }

        /// <summary>
        /// aArray must be at least as long as the mask; the result keeps the flagged elements in
        /// their original order and is sized by the count of true flags.
        /// </summary>
        public static float[] ShrinkArrayUsingMask(float[] aArray, bool[] aPixelsToUseMask)
        {
            var lLength = aPixelsToUseMask.Length;
            var lShrunkArray = new float[aPixelsToUseMask.Count(x => x)];

            int lCount = 0;
            for (var i = 0; i < lLength; i++)
            {
                if (aPixelsToUseMask[i])
                {
                    lShrunkArray[lCount] = aArray[i];
                    lCount++;
                }
            }

            return lShrunkArray;
        }

        public static string RangeToMaskString(DoubleRange aRange)
        {
            // Uses two decimals in invariant culture, so 200 to 300 becomes "200.00;300.00"; finer
            // precision is lost on a round trip.
            return StringExtensions.ToStringInvariant(aRange.Min, "F2") + ";" + StringExtensions.ToStringInvariant(aRange.Max, "F2");
        }

        public static string RangeMaskToMaskString(RangeMask aRanges)
        {
            var lRangeStrings = aRanges.Ranges.Select(x => RangeToMaskString(x)).ToArray();
            // Pairs are joined with the same separator as the two bounds, giving a flat list in
            // which every two numbers form one range.
            return string.Join(";", lRangeStrings);
        }

        public static RangeMask MaskStringToRangeMask(string aMaskString)
        {
            // Null, empty or blank text gives an empty mask rather than an error.
            if (string.IsNullOrWhiteSpace(aMaskString))
            {
                return new RangeMask();
            }

            var lMaskParts = aMaskString.Split(';').Select(x => StringExtensions.ParseDoubleInvariant(x)).ToArray();

            if (lMaskParts.Length % 2 != 0)
            {
                throw new WrongMaskStringException("Odd number of mask range numbers");
            }

            var lResult = new RangeMask();

            for (int i = 0; i < lMaskParts.Length; i += 2)
            {
                var lRange = new DoubleRange(lMaskParts[i], lMaskParts[i + 1]);
                // Going through SetMaskRange merges overlapping pairs and drops zero-width ones,
                // so the result can hold fewer ranges than the text lists.
                lResult.SetMaskRange(lRange);
            }

            return lResult;
        }

        public class WrongMaskStringException : Exception
        {
            public WrongMaskStringException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Returns true only when parsing succeeds. Format, overflow and odd-count errors show the
        /// dialog and return false. Any other exception, such as the one SetMaskRange throws for an
        /// invalid range, propagates to the caller.
        /// </summary>
        public static bool CheckMaskStringAndShowInfoDialogIfWrong(string aNewString)
        {
            try
            {
                MaskStringToRangeMask(aNewString);
                return true;
            }
            catch (Exception ex) when (ex is WrongMaskStringException || ex is FormatException || ex is OverflowException)
            {
                DialogHelper.ShowInformation("Wrong input: " + ex.Message + "\n\nPlease enter two values per range, separated by semicolon, e.g. \"200;300 ; 400;500\"", "ElvoTra Information", null);
                return false;
            }
        }
    }
}
