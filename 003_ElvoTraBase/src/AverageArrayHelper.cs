/*
 * Averages equally long float arrays element by element, summing in double and converting back to
 * float through MathBasics.SafeDoubleToFloat. CalculateAverage checks the input and picks a
 * sequential or parallel path by total element count. The parallel path splits the list into index
 * ranges, averages each range with the sequential routine and merges the results into one shared
 * sum under a lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElvoTra.Base
{
    public class AverageArrayHelper
    {
        public static float[] CalculateAverage(IEnumerable<float[]> aArrays)
        {
            Guard.HasItems(aArrays, nameof(aArrays));

            var arrayList = aArrays.ToList();

            // Takes the expected length from the first array, so the input must hold at least one
            // array; a length mismatch in any array throws.
            int arraySize = arrayList[0].Length;
            if (aArrays.Any(x => x.Length != arraySize))
                throw new ArgumentException("Arrays must have same size");

            // Decide which method to choose based on size of arrays, 10485760 is a size where the single core version and the multicore are equal (on 8 core machine)
            if (arrayList.Count * arraySize > 10485760)
                return calculateAverageParallel(arrayList);
            else
                return calculateAverageSequential(arrayList);
        }

        static float[] calculateAverageParallel(List<float[]> aArrays)
        {
            int arraySize = aArrays[0].Length;
            int arrayCount = aArrays.Count;
            object lockObject = new object();

            // Partitioner added to the parallel loop to reduce locks
            double[] sumArray = new double[arraySize];
            for (int i = 0; i < arraySize; i++)
                sumArray[i] = 0;

            // Each partition covers a contiguous range of list positions, so the lock is taken
            // once per partition rather than once per array.
            Parallel.ForEach(
                Partitioner.Create(0, aArrays.Count),
                item =>
                {
                    var subList = new List<float[]>();
                    for (int i = item.Item1; i < item.Item2; i++)
                        subList.Add(aArrays[i]);
                    // Now compute the sequential average for this sub-list
                    var localAverage = calculateAverageSequential(subList);

                    // Combine results
                    lock (lockObject)
                    {
                        // Multiplying the partition average by its array count turns it back into
                        // a partial sum, e.g. 3 arrays averaging 2.0 at an index add 6.0; the lock
                        // is needed because all partitions write the same sumArray. The
                        // intermediate float average can round slightly differently from the
                        // sequential path.
                        for (int i = 0; i < arraySize; i++)
                            sumArray[i] += localAverage[i] * subList.Count;
                    }
                }
            );


            float[] averageArray = new float[arraySize];
            for(int i = 0; i < arraySize; i++)
                averageArray[i] = MathBasics.SafeDoubleToFloat(sumArray[i] / arrayCount);

            return averageArray;
        }


        static float[] calculateAverageSequential(List<float[]> aArrays)
        {
            int arraySize = aArrays[0].Length;
            int arrayCount = aArrays.Count;
            double[] sumArray = new double[arraySize];

            for(int i = 0; i < arraySize; i++)
                sumArray[i] = 0;

            foreach (var arr in aArrays)
                for (int i = 0; i < arraySize; i++)
                    sumArray[i] += arr[i];

            float[] averageArray = new float[arraySize];
            for (int i = 0; i < arraySize; i++)
                averageArray[i] = MathBasics.SafeDoubleToFloat(sumArray[i] / arrayCount);

            return averageArray;
        }
    }
}
