using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Measurement.PositionListSort
{
    public static class RealPositionListHelper
    {
        /// <summary>
        /// Calculates the XY length of the way visiting all particle coordinates <paramref name="list"/> one by one in list order
        /// </summary>
        /// <param name="list"><see cref="RealPositionMicrons"/> list</param>
        /// <returns>length as double</returns>
        public static double CalculateXYWay(List<RealPositionMicrons> list)
        {
            // An empty list or one with a single position gives no travel and returns 0.
            if (list.Count() < 2)
            {
                return 0;
            }

            var length = 0.0;

            // Adds the straight-line distance between each pair of neighbours, for example (0,0),
            // (3,4), (3,10) gives 5 + 6 = 11.
            for (var i = 1; i < list.Count(); i++)
            {
                var extendX = Math.Pow(list[i - 1].X - list[i].X, 2);
                var extendY = Math.Pow(list[i - 1].Y - list[i].Y, 2);
                var partialLength = Math.Sqrt(extendX + extendY);
                length += partialLength;
            }
            return length;
        }

        /// <summary>
        /// Converts an enumerator to a list
        /// </summary>
        /// <param name="aEnumerator">enumerator</param>
        /// <returns>list</returns>
        public static List<T> EnumeratorToList<T>(IEnumerator<T> aEnumerator)
        {
            var list = new List<T>();

            // Reads from the enumerator's current position to the end, so items it has already
            // passed are not included.
            while (aEnumerator.MoveNext())
            {
                list.Add(aEnumerator.Current);
            }

            return list;
        }
    }
}
