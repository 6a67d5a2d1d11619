/*
 * Checks standard deviation and exact median on tiny arrays.
 */
using ElvoTra.Base;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class MathStatisticsTests
    {
        [Fact]
        public void StdDevAndExactMedianOfPlainArrays()
        {
            // The mean is 3.5 and each deviation is 0.5, giving 0.5, the population form; {10,14}
            // likewise gives 2.
            Assert.Equal(0.5, new double[] { 3, 4 }.GetStdDev(), 10);
            Assert.Equal(2.0, new int[] { 10, 14 }.GetStdDev(), 10);

            // Sorted, the values are 1, 2, 4, 8, so the middle pair averages to 3.
            Assert.Equal(3, MathStatistics.CalculateMedianExact(new int[] { 4, 1, 2, 8 }));
            Assert.Equal(2.5, MathStatistics.CalculateMedianExact(new double[] { 4, 1, 2, 3 }), 10);
        }
    }
}
