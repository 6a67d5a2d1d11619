/*
 * Runs a Daubechies-4 transform on eight values for both boundary policies, once on the values
 * alone and once with the same values inside a padded array read from offset 2. The first-level
 * approximation and detail arrays must match, so the offset makes the transform read just those
 * eight values.
 */
using System.Linq;
using ElvoTra.Base;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class WaveletTransformationTests
    {
        [Theory]
        [InlineData(WaveletBoundaryPolicy.PeriodicPointReflection)]
        [InlineData(WaveletBoundaryPolicy.ContinueBorder)]
        public void CalculateWT_WithADataOffset_GivesTheSameCoefficientsAsTheRangeAlone(WaveletBoundaryPolicy aPolicy)
        {
            var wt = new WaveletTransformation { WaveletKind = WaveletKind.Daubechie4, NumberOfDataValues = 8, WaveletBoundaryPolicy = aPolicy };
            wt.Init();
            var data = new float[] { 1, 3, 2, 5, 4, 6, 8, 7 };

            var alone = wt.CreateBufferInfo();
            wt.CalculateWT(data, alone);
            var withOffset = wt.CreateBufferInfo();
            // If the transform read past the range, the padding of 100 on each side would change
            // the coefficients; the offset 2 skips the leading pair.
            wt.CalculateWT(new float[] { 100, 100 }.Concat(data).Concat(new float[] { 100, 100 }).ToArray(), withOffset, 2);

            Assert.Equal(alone.WaveletArrayList[0].ApproxArray, withOffset.WaveletArrayList[0].ApproxArray);
            Assert.Equal(alone.WaveletArrayList[0].DetailArray, withOffset.WaveletArrayList[0].DetailArray);
        }
    }
}
