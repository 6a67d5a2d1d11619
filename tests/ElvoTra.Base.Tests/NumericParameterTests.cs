/*
 * Checks how an int parameter with limits 0 to 10 handles a write beyond its limit and a move of
 * its limits.
 */
using ElvoTra.Base;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class NumericParameterTests
    {
        [Fact]
        public void AWriteBeyondTheLimitLeavesAValueAtTheLimitUnchanged()
        {
            var parameter = new IntParameter("P", 0, 10, 10);
            parameter.Value = 5;
            parameter.Value = 10;
            int changes = 0;
            parameter.OnParameterChanged += () => changes++;

            // 12 is above the maximum: the value stays 10, no change event fires, and the previous
            // value remains 5.
            parameter.Value = 12;

            Assert.Equal(10, parameter.Value);
            Assert.Equal(0, changes);
            Assert.Equal(5, (int)parameter.GenericLastValue);
        }

        [Fact]
        public void NewLimitsClampTheValueWhileTheChecksAreOn()
        {
            var parameter = new IntParameter("P", 0, 10, 5);

            // Raising the minimum to 7 pulls the current value 5 up to the new minimum.
            parameter.SetMinimum(7);
            Assert.Equal(7, parameter.Value);

            parameter.Value = 9;
            parameter.SetMaximum(8);
            Assert.Equal(8, parameter.Value);
        }
    }
}
