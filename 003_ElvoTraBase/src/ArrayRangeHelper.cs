/*
 * Turns a value interval into an index run of an array with ascending values, and copies such a
 * run out as a new array.
 */
using System.Linq;

namespace ElvoTra.Base
{
    public static class ArrayRangeHelper
    {
        /// <summary>
        /// Finds the first element &gt;= Min, then extends while elements stay &lt;= Max and stops
        /// at the first larger one; for [1,2,3,4,5] and range 2..4 this gives start 1 and count 3,
        /// and null if no element reaches Min.
        /// </summary>
        public static PixelRange GetArrayPixelRange(double[] aArray, DoubleRange aRangeInArray)
        {
            int firstIndex = -1;
            int lastIndex = -1;
            int size = aArray.Length;
            for (int i = 0; i < size; i++)
            {
                if (firstIndex == -1 && aArray[i] >= aRangeInArray.Min)
                {
                    firstIndex = i;
                    lastIndex = i;
                }

                if (aArray[i] <= aRangeInArray.Max)
                    lastIndex = i;
                else
                    break;
            }

            if (firstIndex == -1)
                return null;

            return new PixelRange(firstIndex, lastIndex - firstIndex + 1);
        }

        public static T[] GetPartOfarray<T>(T[] aArray, PixelRange aPixelRange)
        {                    
            if (aPixelRange.FirstPixelIndex + aPixelRange.NumPixels > aArray.Length)
                throw new System.ArgumentException("Array is smaller than range");

            return aArray.Skip(aPixelRange.FirstPixelIndex).Take(aPixelRange.NumPixels).ToArray();
        }
    }
}
