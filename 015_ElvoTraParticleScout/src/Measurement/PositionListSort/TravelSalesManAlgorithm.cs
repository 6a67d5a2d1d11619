/*
 * Helpers for the nearest-neighbour walk. One finds the start point as the top-left position. The
 * other does a linear scan for the point closest to a given start by Euclidean distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Measurement.PositionListSort
{
    public static class TravelSalesManAlgorithm
    {
        public static int GetIndexOfTopLeftPosition(List<RealPositionMicrons> positions)
        {
            var maxY = positions.Max(x => x.Y);

            var top = positions.Where(x => x.Y == maxY);

            var minX = top.Min(x => x.X);

            var left = top.Where(x => x.X == minX);

            // IndexOf returns the first list entry equal to the chosen point, so duplicates of the
            // top-left point resolve to the earliest index; an empty list makes Max throw.
            return positions.IndexOf(left.First());
        }

        public static int GetIndexOfPointWithShortestDistance(RealPositionMicrons start, List<RealPositionMicrons> list, CancellationToken ct)
        {
            int index = 0;
            double shortestDistance = 0;
            bool first = true;

            for (int i = 0; i < list.Count; ++i)
            {
                ct.ThrowIfCancellationRequested();

                double distance = calculateEuclideanDistance(start, list[i]);

                if (first)
                {
                    first = false;
                    index = i;
                    shortestDistance = distance;
                }
                else
                {
                    // The strict comparison keeps the earliest index on ties: from (0,0), the list
                    // (3,4),(5,0) gives distances 5 and 5 and returns 0. An empty list also
                    // returns 0.
                    if (shortestDistance > distance)
                    {
                        index = i;
                        shortestDistance = distance;
                    }
                }
            }

            return index;
        }

        private static double calculateEuclideanDistance(RealPositionMicrons startPoint, RealPositionMicrons nextPoint)
        {
            return Math.Sqrt(Math.Pow(startPoint.X - nextPoint.X, 2) + Math.Pow(startPoint.Y - nextPoint.Y, 2));
        }
    }
}
