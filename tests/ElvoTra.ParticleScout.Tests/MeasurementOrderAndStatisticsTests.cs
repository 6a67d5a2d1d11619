/*
 * Covers the measurement order and the statistics table. StrategySelector returns particles either
 * in a nearest-neighbour walk or in the given order. StatisticsHelper gives min, max, mean and
 * median of each property as two-decimal strings, plus counts of distinct materials and
 * oversaturated spectra.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Measurement;
using ElvoTra.ParticleScout.Measurement.PositionListSort;
using ElvoTra.ParticleScout.ParticleManager;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    public class MeasurementOrderAndStatisticsTests
    {
        [Fact]
        public void ShortestPathStartsTopLeftAndWalksToTheNearestPoint()
        {
            // Only (10, 50) has the largest Y, so the walk starts there.
            var positions = new[] { (100, 0), (0, 0), (90, 0), (10, 50), (50, 0) };
            // Each particle is named by its tuple's text, for example "(10, 50)".
            var particles = positions.Select(p => new ParticleWithMeasurementPosition(new Particle(p.ToString()), new RealPositionMicrons(p.Item1, p.Item2, 0))).ToList();

            var order = new List<string>();
            // From (10, 50) the nearest point is (0, 0) at about 51 µm, ahead of (50, 0) at about
            // 64. The walk then goes to (50, 0) at 50, (90, 0) at 40 and (100, 0) at 10.
            foreach (var x in StrategySelector.GetStrategy(particles, SortListStrategy.TravelSalesMan))
                order.Add(x.Particle.Name);
            // Top is the largest Y (microscope coordinates).
            Assert.Equal(new[] { "(10, 50)", "(0, 0)", "(50, 0)", "(90, 0)", "(100, 0)" }, order);

            var userOrder = new List<string>();
            foreach (var x in StrategySelector.GetStrategy(particles, SortListStrategy.Sorted))
                userOrder.Add(x.Particle.Name);
            // Sorted keeps the input order unchanged.
            Assert.Equal(particles.Select(x => x.Particle.Name), userOrder);
        }

        [Fact]
        public void StatisticsGiveRangeMeanAndMedianOfEachPropertyAndCountMaterials()
        {
            var particles = new[] { 1.0, 2.0, 6.0 }.Select((area, i) =>
            {
                var particle = new Particle("P" + i);
                particle.Properties.Add(DefinedPropertyDescriptions.Area, area);
                // Only P0 is PP, which makes two materials, and only P2's SpectrumProperties gets
                // true.
                particle.ParticleSpectrumList.Add(new SpectrumAndMaterial { Material = new Material(i == 0 ? "PP" : "PE"), SpectrumProperties = new SpectrumProperties(i == 2) });
                return particle;
            }).ToList();

            var statistics = StatisticsHelper.GetStatistics(particles);

            var area = statistics.Single(x => x.Name == DefinedPropertyDescriptions.Area.Name);
            // For areas 1, 2 and 6 the mean is 9 / 3 = 3 and the median is 2.
            Assert.Equal(new[] { "1.00", "6.00", "3.00", "2.00" }, new[] { area.Min, area.Max, area.Avg, area.Median });
            // The counts are read from the Min column.
            Assert.Equal("2", statistics.Single(x => x.Name == "Different Materials").Min);
            Assert.Equal("1", statistics.Single(x => x.Name == "# of Oversaturated").Min);
        }

        [Fact]
        public void StatisticsCountHundredAndMoreValuesExactly()
        {
            // There are 120 particles, each with its own material and a true SpectrumProperties
            // flag, so both counts must read exactly 120.
            var particles = Enumerable.Range(0, 120).Select(i =>
            {
                var particle = new Particle("P" + i);
                particle.ParticleSpectrumList.Add(new SpectrumAndMaterial { Material = new Material("M" + i), SpectrumProperties = new SpectrumProperties(true) });
                return particle;
            }).ToList();

            var statistics = StatisticsHelper.GetStatistics(particles);

            Assert.Equal("120", statistics.Single(x => x.Name == "Different Materials").Min);
            Assert.Equal("120", statistics.Single(x => x.Name == "# of Oversaturated").Min);
        }
    }
}
