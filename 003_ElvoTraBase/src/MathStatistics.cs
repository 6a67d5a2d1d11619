using System;
using System.Linq;


// All of the generic methods in this class restirct T to be of value type.
// Ideally, we should restrict T to be of number type. Neither .NET nor C# nor C++/CLI support
// a generic parameter contraint for number types. A number of solutions have been discused here:
// http://stackoverflow.com/questions/32664/can-you-constrain-a-generic-type-to-only-numeric-types-in-c
// I didn't think it was worth the work to add something like this. Instead, every time we call a 
// method from this class, we have to make sure that we have T be of value type.

namespace ElvoTra.Base
{
    public static class MathStatistics
    {
        /// <summary>
        /// Uses dynamic comparisons because C# has no operator constraint for generic numbers. Ties
        /// keep the first index, because only strictly smaller or larger values replace the current
        /// one.
        /// </summary>
        public static MinMax<T> GetMinMax<T>(this T[] aArray) where T : struct, IComparable<T>
        {
            int paramLength = aArray.Length;

            if (paramLength == 0)
            {
                throw new ArgumentException("Empty Array");
            }

            int minIndex = -1;
            int maxIndex = -1;

            T min = default;
            T max = default;

            for (int i = 0; i < paramLength; i++)
            {
                // The first element seeds both min and max, so the default value never takes part
                // in a comparison.
                if (i == 0 || (dynamic)aArray[i] < min)
                {
                    min = (dynamic)aArray[i];
                    minIndex = i;
                }

                if (i == 0 || (dynamic)aArray[i] > max)
                {
                    max = (dynamic)aArray[i];
                    maxIndex = i;
                }
            }

            return new MinMax<T>(min, max, minIndex, maxIndex);
        }

        public static double GetStdDev<T>(this T[] aArray) where T : struct, IComparable<T>
        {
            int paramLength = aArray.Length;

            if (paramLength == 0)
            {
                throw new ArgumentException("Empty Array");
            }

            // Squared deviations from the mean are summed, so this is the population standard
            // deviation. For [3, 4] it gives 0.5.
            double mean = AverageGeneric<T>(aArray);
            double sum = 0;
            for (int i = 0; i < paramLength; i++)
                sum += ((dynamic)aArray[i] - mean) * ((dynamic)aArray[i] - mean);
            return Math.Sqrt(sum / paramLength);
        }

        // New Interface:
        // Calculate the Minimum, Maximum and Average in one iteration
        public static MinMaxAvg<T> GetMinMaxAvg<T>(this T[] aArray) where T : struct, IComparable<T>
        {
            int paramLength = aArray.Length;

            if (paramLength == 0)
            {
                throw new ArgumentException("Empty Array");
            }

            T min = default, max = default;
            double sum = 0.0;

            for (int i = 0; i < paramLength; i++)
            {
                if (i == 0 || (dynamic)aArray[i] < min)
                {
                    min = (dynamic)aArray[i];
                }

                if (i == 0 || (dynamic)aArray[i] > max)
                {
                    max = (dynamic)aArray[i];
                }

                // The sum is kept as a double, so the average is not truncated for integer T. For
                // [1, 2] it is 1.5.
                sum += (dynamic)aArray[i];
            }
            double avg = sum / paramLength;
            return new MinMaxAvg<T>(min, max, avg);
        }

        // New Interface:
        // Calculates only the average.
        // The Avereage now calculates the sum of doubles instead of casting every value
        // to the generic type. This will be faster the the original implementation.
        public static double AverageGeneric<T>(this T[] aArray) where T : struct, IComparable<T>
        {
            int paramLength = aArray.Length;

            if (paramLength == 0)
            {
                throw new ArgumentException("Empty Array");
            }

            double dSum = 0;
            for (int i = 0; i < paramLength; i++)
                dSum += (dynamic)aArray[i];
            dSum /= paramLength;
            return dSum;
        }

        // New Interface:
        // Calculates only the standard deviation.
        public static double StandardDeviation<T>(this T[] aArray) where T : struct, IComparable<T>
        {
            // Makes two passes over the data: one for the average, one for the deviation.
            return StandardDeviationFast<T>(aArray, AverageGeneric<T>(aArray));
        }

        // New Interface:
        // Calculates only the standard deviation.
        // This is faster if you have already calculated the average of the data array.
        // For this purpose you can use the GetMinMaxAvg function.
        public static double StandardDeviationFast<T>(this T[] aArray, double aAverage) where T : struct, IComparable<T>
        {
            int paramLength = aArray.Length;

            if (paramLength == 0)
            {
                throw new ArgumentException("Empty Array");
            }

            dynamic sum = default(T);
            for (int i = 0; i < paramLength; i++)
            {
                dynamic delta = (dynamic)aArray[i] - (dynamic)aAverage;
                sum += Math.Pow(delta, 2);
            }
            // Divides by the count, not count - 1, so this is the population deviation. For [2, 4]
            // with average 3 it gives 1.
            sum /= paramLength;
            sum = Math.Sqrt(sum);

            return sum;
        }

        // New Interface:
        // Calculates an approximation of the median using a buffer of data.
        // The buffer must have at least 3 elements, otherwise it returns the first element.
        public static T CalculateMedian<T>(T[] aMedianBuffer) where T : struct, IComparable<T>
        {
            return calculateMedian(aMedianBuffer, false);
        }

        // New Interface:
        // Calculates an exact median using a buffer of data.
        // The buffer must have at least 3 elements, otherwise it returns the first element.
        public static T CalculateMedianExact<T>(T[] aMedianBuffer) where T : struct, IComparable<T>
        {
            return calculateMedian(aMedianBuffer, true);
        }

        // Calculates the median using a buffer of data, exact only if allowed.
        // The buffer must have at least 3 elements, otherwise it returns the first element.
        private static T calculateMedian<T>(T[] aMedianBuffer, bool aAllowExactCalculation) where T : struct, IComparable<T>
        {
            int paramLength = aMedianBuffer.Length;

            // Fewer than 3 values skip selection and return the first element, so a 2-value buffer
            // does not average its values.
            if (paramLength < 3)
            {
                return aMedianBuffer[0];
            }

            // Lower middle index. For 5 values it is 2; for 4 values it is 1, and the exact path
            // also takes index 2 and averages them.
            int median = (paramLength - 1) / 2;

            // Two middle values are averaged only for even lengths on the exact path. The
            // approximate path returns the lower middle value.
            bool evenValues = paramLength % 2 == 0 && aAllowExactCalculation;
            int medianValues = evenValues ? 2 : 1;

            // Accumulated through dynamic because operators such as + cannot be applied to an
            // unconstrained generic T.
            dynamic medians = default(T);
            for (int i = 0; i < medianValues; i++)
            {
                medians += SortTools.QuickSelect(aMedianBuffer, median);
                ++median;
            }

            if (evenValues)
                medians = (T)Convert.ChangeType(medians / 2.0, typeof(T));

            return medians;
        }

        public static double[] GetPercentages<T>(T[] aArray) where T : struct, IComparable<T>
        {
            int paramLength = aArray.Length;
            T sum = default;
            for (int i = 0; i < paramLength; i++)
            {
                // The sum uses absolute values while each share keeps its sign. For [3, -1] the
                // sum is 4 and the result is [75, -25].
                sum += Math.Abs((dynamic)aArray[i]);
            }

            double[] percentages = new double[paramLength];
            for (int i = 0; i < paramLength; i++)
            {
                // A near-zero total yields 0% for every entry instead of dividing by almost
                // nothing. An empty input returns an empty array.
                if (Math.Abs((dynamic)sum) < 1E-30)
                {
                    percentages[i] = 0;
                }
                else
                {
                    double value = (100.0 * (dynamic)aArray[i]) / sum;
                    percentages[i] = value;
                }
            }

            return percentages;
        }

        public static double GetSmallestDelta(double[] aData)
        {
            int paramLength = aData.Length;
            // A single point has no neighbour, so 0 is returned. An empty array reaches the
            // indexer and throws.
            if (paramLength == 1)
            {
                return 0;
            }

            double result = aData[1] - aData[0];
            // Starting at 1 re-checks the first pair that seeded the result, which does not change
            // it. Unsorted data can give a negative step.
            for (int i = 1; i < paramLength; i++)
            {
                double delta = aData[i] - aData[i - 1];

                if (result > delta)
                {
                    result = delta;
                }
            }

            return result;
        }

        public static MinMax<double> GetMinMaxDelta(double[] aData)
        {
            int paramLength = aData.Length;
            // A single point reports all values and indices as 0.
            if (paramLength == 1)
            {
                return new MinMax<double>(0, 0, 0, 0);
            }

            int minDeltaIndex = 0;
            int maxDeltaIndex = 0;

            double min = aData[1] - aData[0];

            double max = aData[1] - aData[0];
            for (int i = 1; i < paramLength; i++)
            {
                double delta = aData[i] - aData[i - 1];

                if (delta < min)
                {
                    min = delta;
                    // The stored index is the left point of the pair. For [0, 5, 6] the minimum
                    // step 1 is at index 1.
                    minDeltaIndex = i - 1;
                }

                if (delta > max)
                {
                    max = delta;
                    maxDeltaIndex = i - 1;
                }
            }

            return new MinMax<double>(min, max, minDeltaIndex, maxDeltaIndex);
        }

        //Method assumes a sorted Array 
        public static T GetValueAtSortedPercentageLevel<T>(double aPercentage, T[] aSortedData)
        {
            int paramLength = aSortedData.Length;
            if (paramLength < 1)
            {
                throw new ArgumentOutOfRangeException("Array is empty");
            }

            // The index is truncated toward zero, then clamped into range. For 10 values, 95%
            // gives index 9, 100% gives 10 clamped to 9, and negative percentages give 0.
            int percentageIndex = (int)(paramLength * aPercentage / 100);
            percentageIndex = Math.Max(0, Math.Min(percentageIndex, paramLength - 1));

            return aSortedData[percentageIndex];
        }

        public class MinMax<T> where T : IComparable<T>
        {
            public MinMax(T aMin, T aMax, int aIndexMin, int aIndexMax)
            {
                // Min and Max are put in order so that Min <= Max. The indices are stored exactly
                // as passed.
                if (aMin.CompareTo(aMax) > 0)
                {
                    var swap = aMin;
                    aMin = aMax;
                    aMax = swap;
                }
                Min = aMin;
                Max = aMax;
                IndexMin = aIndexMin;
                IndexMax = aIndexMax;
            }

            public T Min { get; }

            public T Max { get; }

            public int IndexMin { get; }

            public int IndexMax { get; }
        }

        public class MinMaxAvg<T>
        {
            public MinMaxAvg(T aMin, T aMax, double aAvg)
            {
                Min = aMin;
                Max = aMax;
                Avg = aAvg;
            }

            public T Min { get; }

            public T Max { get; }

            public double Avg { get; }
        }
    }
}
