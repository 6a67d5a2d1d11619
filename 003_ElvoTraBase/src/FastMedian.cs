using System;

namespace ElvoTra.Base
{
    /// <summary>
    /// Running medians over a window. The noise estimate takes the median of the absolute second
    /// difference (y[i] - (y[i-1] + y[i+1]) / 2) around each point; it is computed only at every
    /// aStep-th point and interpolated linearly in between, which keeps it fast for large windows.
    /// </summary>
    public static class FastMedian
    {
        public static float[] CalculateNoise(float[] aData, float[] aResultOrNull, int aWindowSize, int aStep, bool aScaleToStandardDeviation)
        {
            int n = aData.Length;
            var result = aResultOrNull ?? new float[n];
            if (n == 0)
                return result;

            var residual = new float[n];
            for (int i = 0; i < n; i++)
            {
                float left = aData[Math.Max(i - 1, 0)];
                float right = aData[Math.Min(i + 1, n - 1)];
                residual[i] = Math.Abs(aData[i] - (left + right) / 2f);
            }

            // For gaussian noise of deviation s the residual has deviation s * sqrt(1.5); the
            // median of its absolute value is 0.6745 times that.
            float scale = aScaleToStandardDeviation ? (float)(1d / (0.6745 * Math.Sqrt(1.5))) : 1f;
            int step = Math.Max(aStep, 1);
            int lastComputed = -1;
            float lastValue = 0;
            for (int i = 0; i < n; i += step)
            {
                float value = Median(residual, i - aWindowSize / 2, i + aWindowSize / 2) * scale;
                result[i] = value;
                if (lastComputed >= 0)
                    interpolate(result, lastComputed, lastValue, i, value);
                lastComputed = i;
                lastValue = value;
            }
            if (lastComputed < n - 1)
            {
                float value = Median(residual, n - 1 - aWindowSize / 2, n - 1 + aWindowSize / 2) * scale;
                result[n - 1] = value;
                interpolate(result, lastComputed, lastValue, n - 1, value);
            }
            return result;
        }

        /// <summary>
        /// Median of the values from aStart to aEnd inclusive; the bounds are clipped to the array.
        /// </summary>
        public static float Median(float[] aData, int aStart, int aEnd)
        {
            aStart = Math.Max(aStart, 0);
            aEnd = Math.Min(aEnd, aData.Length - 1);
            var window = new float[aEnd - aStart + 1];
            Array.Copy(aData, aStart, window, 0, window.Length);
            Array.Sort(window);
            int mid = window.Length / 2;
            return window.Length % 2 == 1 ? window[mid] : (window[mid - 1] + window[mid]) / 2f;
        }

        /// <summary>
        /// Running median with the given window size; the window is clipped at the ends.
        /// </summary>
        public static float[] MedianFilter(float[] aData, int aWindowSize)
        {
            var result = new float[aData.Length];
            for (int i = 0; i < aData.Length; i++)
                result[i] = Median(aData, i - aWindowSize / 2, i + aWindowSize / 2);
            return result;
        }

        private static void interpolate(float[] aResult, int aFrom, float aFromValue, int aTo, float aToValue)
        {
            for (int j = aFrom + 1; j < aTo; j++)
                aResult[j] = aFromValue + (aToValue - aFromValue) * (j - aFrom) / (aTo - aFrom);
        }
    }
}
