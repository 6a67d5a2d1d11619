/*
 * Sorts particles into horizontal stripes. The constructor finds the X and Y range of all
 * measurement positions and derives a stripe height from it. It then buckets particles by their Y
 * offset and appends the stripes from the lowest ID upward, each ordered by ascending X. Count and
 * enumeration then read that prebuilt list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Measurement.PositionListSort
{
    public class SortParticleListStripes : ISortedParticleList
    {
        const int minNumberOfStripes = 10;

        private readonly List<ParticleWithMeasurementPosition> sortedList = new List<ParticleWithMeasurementPosition>();

        public SortParticleListStripes(IEnumerable<ParticleWithMeasurementPosition> particleList)
        {
            var minMax = getMinMax(particleList.Select(x => x.MeasurementPosition));

            int divisor = calcualteYDivisor(minMax);

            // In the 50-stripe example below, this is 500/50 = 10.
            double stripHeight = minMax.DiffY / divisor;

            // GroupBy yields stripes in the order their first member appears in the input, so they
            // are ordered by stripe ID.
            foreach (var stripGroup in particleList.GroupBy(x => toGroupID(x.MeasurementPosition.Y, stripHeight, minMax.MinY)).OrderBy(g => g.Key))
            {
                sortedList.AddRange(stripGroup.OrderBy(x => x.MeasurementPosition.X));
            }
        }

        private static int toGroupID(double y, double stripHeight, double minY)
        {
            y -= minY;
            // Truncation picks the stripe: with minY 0 and height 10, y 25 gives ID 2, and a y
            // equal to MaxY gets an ID equal to the stripe count.
            return (int)(y / stripHeight);
        }

        private static int calcualteYDivisor(MinMax minMax)
        {
            double divisor;
            // The stripe count depends on the shape of the area. DiffX 500 with DiffY 100 always
            // gives 10 stripes. DiffX 100 with DiffY 500 gives 500/(100/10) = 50, so each stripe
            // is about a tenth of the narrower side tall.
            if (minMax.DiffX > minMax.DiffY)
            {
                divisor = minMax.DiffY / minNumberOfStripes;
            }
            else
            {
                divisor = minMax.DiffX / minNumberOfStripes;
            }

            return (int)Math.Round(minMax.DiffY / divisor);
        }

        private static MinMax getMinMax(IEnumerable<RealPositionMicrons> particleList)
        {
            // Each of these queries enumerates the input again, and an empty input makes Min throw
            // InvalidOperationException.
            double minX = particleList.Select(x => x.X).Min();
            double maxX = particleList.Select(x => x.X).Max();
            double minY = particleList.Select(x => x.Y).Min();
            double maxY = particleList.Select(x => x.Y).Max();

            return new MinMax(minX, maxX, minY, maxY);
        }

        public int Count => sortedList.Count();

        public IEnumerator<ParticleWithMeasurementPosition> GetEnumerator()
        {
            return sortedList.GetEnumerator();
        }

        private struct MinMax
        {
            public MinMax(double minX, double maxX, double minY, double maxY)
            {
                MinX = minX;
                MaxX = maxX;
                MinY = minY;
                MaxY = maxY;
            }

            public double MinX { get; }
            public double MaxX { get; }
            public double MinY { get; }
            public double MaxY { get; }

            public double DiffX => MaxX - MinX;
            public double DiffY => MaxY - MinY;
        }
    }
}
