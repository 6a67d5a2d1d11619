/*
 * Checks numeric building blocks against results known in closed form: FFT bin magnitudes of a
 * cosine, forward-then-back round trips, a clamped cubic spline on a parabola, a least-squares mix
 * of two basis vectors, and the Gauss stack on a flat signal. FFTDouble works on numbered buffers
 * created in advance. Each transform reads one buffer and writes another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using ElvoTra.Base;
using ElvoTra.Base.GaussStack.DataObjects;
using ElvoTra.Base.GaussStack.Models;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class NumericsTests
    {
        [Fact]
        public void FFTOfACosineHasNTimesHalfItsAmplitudeAtItsFrequency()
        {
            var fft = new FFTDouble();
            // Two buffers of 8 points each: buffer 0 holds the signal and buffer 1 its spectrum.
            fft.CreateBuffers(2, 8);
            for (int k = 0; k < 8; k++)
                fft.Buffers[0][k] = new Complex(Math.Cos(2 * Math.PI * k / 8), 0);

            fft.Fourier(0, 1);

            // The default mode normalises only the back transform, so each bin holds N/2 = 4.
            Assert.Equal(4.0, fft.Buffers[1][1].Magnitude, 10);
            Assert.Equal(4.0, fft.Buffers[1][7].Magnitude, 10);
            // Bin 0, the mean, and bin 2 must stay empty.
            Assert.Equal(0.0, fft.Buffers[1][0].Magnitude, 10);
            Assert.Equal(0.0, fft.Buffers[1][2].Magnitude, 10);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FFTForwardThenBackGivesTheSignalBack(bool aReal)
        {
            var fft = new FFTDouble();
            // Three buffers: the signal, its spectrum, and the signal transformed back.
            fft.CreateBuffers(3, 8);
            for (int k = 0; k < 8; k++)
                fft.Buffers[0][k] = new Complex(1 + Math.Cos(2 * Math.PI * k / 8) + 0.5 * k, 0);

            if (aReal)
            {
                fft.RealFourier(0, 1);
                fft.RealBackFourier(1, 2);
            }
            else
            {
                fft.Fourier(0, 1);
                fft.BackFourier(1, 2);
            }

            for (int k = 0; k < 8; k++)
                Assert.Equal(fft.Buffers[0][k].Real, fft.Buffers[2][k].Real, 10);
        }

        [Fact]
        public void ClampedCubicSplineReproducesAParabola()
        {
            var x = new double[] { 0, 1, 2, 3, 4 };
            // The end derivatives given are those of x², 0 at x = 0 and 8 at x = 4, so the spline
            // equals the parabola: 2.5² = 6.25 and 0.5² = 0.25.
            var spline = new CubicSplineInterpolationXY(x, x.Select(v => v * v).ToArray(), aUpperFirstDerivative: 8, aLowerFirstDerivative: 0);

            Assert.Equal(6.25, spline.Interpolate(2.5), 10);
            Assert.Equal(0.25, spline.Interpolate(0.5), 10);
        }

        [Fact]
        public void LinearEquationSolverFindsTheWeightsOfAMix()
        {
            var basis1 = new float[] { 1, 2, 0, 1 };
            var basis2 = new float[] { 0, 1, 3, 1 };
            // mix = 2·basis1 + 0.5·basis2 = {2, 4.5, 1.5, 2.5}.
            var mix = basis1.Zip(basis2, (a, b) => 2 * a + 0.5f * b).ToArray();
            var solver = new LinearEquationSolver(new List<float[]> { basis1, basis2 });
            // Init is called, and must report success, before GetResult is used.
            Assert.True(solver.Init());

            var weights = solver.GetResult(mix, out float error);

            Assert.Equal(2, weights[0], 4);
            Assert.Equal(0.5, weights[1], 4);
            // An exact mix leaves no residual error.
            Assert.Equal(0, error, 4);
        }

        [Fact]
        public void GaussStackKeepsAFlatSignalAndWidensItsSigmas()
        {
            const int size = 64;
            // Iteration counts and filters are made first, because Calculate, the sigma detection
            // and Analyze all take them.
            var iterations = GaussStackAlgorithm.InitializeNumbersOfIterations(size, 10, 2);
            var filters = GaussStackAlgorithm.InitializeGaussStackFilters(size, iterations.NumberOfIterations, 2, 2);
            var data = Enumerable.Repeat(3f, size).ToArray();

            var stack = GaussStackAlgorithm.Calculate(data, iterations, filters);
            var sigmas = GaussStackSigmaDetector.DetectSigmas(size, iterations, filters);
            var filtered = GaussStackAnalyzer.Analyze(data, stack, sigmas, new NoiseData(Enumerable.Repeat(0.1f, size).ToArray(), 3));

            // The first sigma is zero, and each later sigma is strictly larger than the one
            // before.
            Assert.Equal(0, sigmas[0], 5);
            Assert.True(sigmas.Zip(sigmas.Skip(1), (a, b) => b > a).All(x => x));
            // Filtering a constant 3 must leave every sample at 3.
            Assert.All(filtered, v => Assert.Equal(3f, v, 3));
        }
    }
}
