using System.Linq;

namespace ElvoTra.Base
{
    /// <summary>
    /// Calculates the index in an array considering the border conditions specified by the parameter 
    /// </summary> 
    public static class ArrayIndexBorderCalculator
    {
        /// <summary>
        /// Maps any index into 0..aIntervalSize-1 like a true modulo, e.g. -1 with size 5 gives 4
        /// and -7 gives 3; aIntervalSize must be positive.
        /// </summary>
        public static int ConvertIndexToPeriodicInterval(int aIndex, int aIntervalSize)
        {
            // C# % keeps the sign of the dividend, so negative indexes are first shifted up by
            // whole periods before taking the remainder.
            if (aIndex >= 0)
                return aIndex % aIntervalSize;
            else
                return ((aIndex - ((aIndex / aIntervalSize) - 1) * aIntervalSize) % aIntervalSize);
        }

        /// <summary>
        /// Reflects the index back and forth over the interval, e.g. with size 4: 4 gives 3, 5
        /// gives 2, 8 gives 0 and -1 gives 0.
        /// </summary>
        public static int ConvertIndexToMirrorPeriodicInterval(int aIndex, int aIntervalSize)
        {
            int periodicIndex = ConvertIndexToPeriodicInterval(aIndex, (2 * aIntervalSize));
            // The second half of the doubled period runs backwards, so the border element repeats
            // at each turn.
            if (periodicIndex >= aIntervalSize) periodicIndex = (2 * aIntervalSize) - (1 + periodicIndex);

            return periodicIndex;
        }

        /// <summary>
        /// Gets a value from a double array - if the index is invalid the array returns to the value for the invalid index (continue index)
        /// for example  -1 returns the value at position 0 and size returns at the last position
        /// </summary>
        /// <param name="aDataIndex">Index</param>
        /// <param name="aSourceArray">Source array</param>
        /// <returns>returns top value at index 0 if index negative and bottom value if index is larger than array size - 1</returns>  
        public static T GetValueFromArrayContinueBorder<T>(T[] aSourceArray, int aDataIndex)
        {
            return GetValueFromArrayContinueBorder<T>(aSourceArray, aDataIndex, aSourceArray.Length);
        }

        public static T GetValueFromArrayContinueBorder<T>(T[] aSourceArray, int aDataIndex, int aMaxElements)
        {
            // aMaxElements limits the usable part of the array; it must be at least 1 and no
            // larger than the array length.
            int lastIndex = aMaxElements - 1;
            if (aDataIndex < 0)
            {
                return aSourceArray[0];
            }
            else if (aDataIndex > lastIndex)
            {
                return aSourceArray[lastIndex];
            }
            else
            {
                return aSourceArray[aDataIndex];
            }
        }


        /// <summary>
        /// Gets a value from a double array - if the index is invalid the array returns to the value for the invalid index (continue value)
        /// </summary>
        /// <param name="aDataIndex">Index</param>
        /// <param name="aSourceArray">Source array</param>
        /// <returns></returns>  
        public static T GetValueFromArrayPointReflection<T>(T[] aSourceArray, int aDataIndex) where T: struct
        {
            return GetValueFromArrayPointReflection<T>(aSourceArray, aDataIndex, aSourceArray.Length);
        }

        /// <summary>
        /// Outside the array the value is mirrored through the border point, e.g. data [1, 2, 4] at
        /// index -1 gives 1 + (1 - 1) = 1, and at index -2 gives 1 + (1 - 2) = 0.
        /// </summary>
        public static T GetValueFromArrayPointReflection<T>(T[] aSourceArray, int aDataIndex, int aMaxElements) where T: struct
        {
            int n = aMaxElements;

            if (aDataIndex < 0)
            {
                T startValue = aSourceArray[0];

                int index = ConvertIndexToMirrorPeriodicInterval(aDataIndex, n);
                // dynamic is used because generic T has no arithmetic operators; the result is
                // converted back to T at run time.
                return (dynamic)startValue + ((dynamic)startValue - aSourceArray[index]);
            }
            else if (aDataIndex >= n)
            {
                T endValue = aSourceArray[n - 1];

                int index = ConvertIndexToMirrorPeriodicInterval(aDataIndex, n);
                return (dynamic)endValue + ((dynamic)endValue - aSourceArray[index]);
            }
            else
            {
                return aSourceArray[aDataIndex];
            }
        }
    }
}
