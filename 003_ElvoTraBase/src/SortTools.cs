/*
 * Array ordering helpers: an in-place selection of the k-th smallest element by Hoare
 * partitioning, a key/value sort, and a stable index sort built on LINQ ordering.
 */
using System;
using System.Linq;

namespace ElvoTra.Base
{
    public static class SortTools
    {
        /// <summary>
        /// The k-th smallest value (k from 0); the array is partly reordered.
        /// </summary>
        public static T QuickSelect<T>(T[] aArray, int k) where T : IComparable<T>
        {
            int left = 0;
            int right = aArray.Length - 1;
            while (left < right)
            {
                // The middle element is the pivot. The scans below stop at it at the latest, so i
                // and j stay within left..right.
                T pivot = aArray[(left + right) / 2];
                int i = left;
                int j = right;
                while (i <= j)
                {
                    while (aArray[i].CompareTo(pivot) < 0) i++;
                    while (aArray[j].CompareTo(pivot) > 0) j--;
                    if (i <= j)
                    {
                        T swap = aArray[i];
                        aArray[i] = aArray[j];
                        aArray[j] = swap;
                        i++;
                        j--;
                    }
                }
                // After partitioning, everything at or below j is no greater than the pivot, and
                // everything from i up is no smaller. The search continues only on the side that
                // holds k; an index between j and i already holds the answer. For example, [3,1,2]
                // with k=1 narrows to index 1 in two passes and returns 2.
                if (k <= j)
                    right = j;
                else if (k >= i)
                    left = i;
                else
                    break;
            }
            // With an empty array, or k outside 0..Length-1, this index access throws
            // IndexOutOfRangeException.
            return aArray[k];
        }

        /// <summary>
        /// Sorts aKeys and reorders aValues the same way.
        /// </summary>
        public static void TupleSort(double[] aKeys, double[] aValues, bool aDescending)
        {
            // Array.Sort with a second array moves aValues along with their keys. It is not
            // stable, so equal keys may end up in any order. The descending case simply reverses
            // the ascending result.
            Array.Sort(aKeys, aValues);
            if (aDescending)
            {
                Array.Reverse(aKeys);
                Array.Reverse(aValues);
            }
        }

        /// <summary>
        /// The indexes of aValues in sorted order; equal values keep their order.
        /// </summary>
        public static int[] IndexSort<T>(T[] aValues, bool aDescending) where T : IComparable<T>
        {
            var indexes = Enumerable.Range(0, aValues.Length);
            // OrderBy and OrderByDescending are stable, so equal values keep index order in both
            // directions. For example, [5,3,5] gives 1,0,2 ascending and 0,2,1 descending.
            return (aDescending ? indexes.OrderByDescending(i => aValues[i]) : indexes.OrderBy(i => aValues[i])).ToArray();
        }
    }
}
