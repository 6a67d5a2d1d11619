using ElvoTra.Base;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class RangeMaskHelperTests
    {
        [Fact]
        public void ShrinkArrayUsingMask_KeepsOnlyTheMaskedValues()
        {
            // Shrinking an array by a boolean mask keeps only the entries whose flag is true, in
            // order: indices 0, 2 and 4.
            var shrunk = RangeMaskHelper.ShrinkArrayUsingMask(new float[] { 1, 2, 3, 4, 5 }, new[] { true, false, true, false, true });

            Assert.Equal(new float[] { 1, 3, 5 }, shrunk);
        }
    }
}
