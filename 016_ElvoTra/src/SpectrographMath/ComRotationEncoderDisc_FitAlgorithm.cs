/*
 * Estimates an encoder disc's radius from readings taken at successive motor steps. The data
 * helper first rotates the raw samples so that they run from the smallest nonzero reading up to
 * the largest. It can then check that the readings are nonzero and strictly increasing, and it
 * drops six samples at each end while assigning evenly spaced step values. The fit algorithm then
 * runs a bounded Levenberg-Marquardt fit of a linear arc-length model with four sine harmonics and
 * returns the fitted radius together with the reading range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;

namespace ElvoTra.SpectrographMath
{
    public class RotationEncoderDisc_FitAlgorithm
    {
        readonly uint stepsForCompleteRotation;
        readonly double encoderResolution_um;

        public RotationEncoderDisc_FitAlgorithm(uint aStepsForCompleteRotation, int aEncoderResolution_nm)
        {
            stepsForCompleteRotation = aStepsForCompleteRotation;
            // Converts the resolution to micrometres, so 50 nm becomes 0.05 µm, which matches the
            // radius unit in the model.
            encoderResolution_um = aEncoderResolution_nm / 1000.0;
        }


        public EncoderDiscProperties GetDiscProperties(double[] continuousSteps, double[] continuousEncoderReadings)
        {
            // Sets up the Levenberg-Marquardt solver with a tiny tolerance for the gradient, the
            // step size and the function value.
            var solver = new LevenbergMarquardtMinimizer(0.001, 1e-15, 1e-15, 1e-15);

            var objectiveModel = ObjectiveFunction.NonlinearModel(new Func<Vector<double>, Vector<double>, Vector<double>>(encoderDiscModelFunction), CreateVector.DenseOfEnumerable(continuousSteps), CreateVector.DenseOfEnumerable(continuousEncoderReadings));

            // The starting point lies inside the bounds below. Its radius guess of 52500 sits
            // between the limits of 50000 and 55000.
            var initialGuess = new[] {
                100, // readingOffset
                52500, // radius
                10, //amp1
                0.01, //phi1
                10, //amp2
                0.01, //phi2
                10, //amp3
                0.01, //phi3
                10, //amp4
                0.01, //phi4
};

            var upperRange = new[] {
                uint.MaxValue, // readingOffset
                55000, // radius
                10000, //amp1
                Math.PI, //phi1
                1000, //amp2
                2*Math.PI, //phi2
                1000,//amp3
                3*Math.PI, //phi3
                1000, //amp4
                4*Math.PI, //phi4
};

            // Each harmonic phase is allowed between -kπ and kπ for its order k.
            var lowerRange = new[] {
                0, // readingOffset
                50000, // radius
                0, //amp1
                -Math.PI, //phi1
                0, //amp2
                -2*Math.PI, //phi2
                0,//amp3
                -3*Math.PI, //phi3
                0, //amp4
                -4*Math.PI, //phi4
};

            var result = solver.FindMinimum(objectiveModel, initialGuess, lowerRange, upperRange);

            // Index 1 is the radius, and a standard error above 1 rejects the fit.
            if (result.StandardErrors[1] > 1)
            {
                throw new ComputingDiscPropertiesException("Unreliable Fit-Result.");
            }

            return new EncoderDiscProperties(result.MinimizingPoint[1], (uint)continuousEncoderReadings.Min(), (uint)continuousEncoderReadings.Max());
        }

        double stepToTau(double step)
        {
            // Converts a step count to a rotation angle in radians. With 1,000,000 steps per
            // rotation, step 250,000 gives π/2.
            return step / stepsForCompleteRotation * 2 * Math.PI;
        }

        Vector<double> encoderDiscModelFunction(Vector<double> parameters, Vector<double> xValues)
        {
            var readingOffset = parameters[0];
            var radius = parameters[1];
            var amp = parameters[2];
            var phi = parameters[3];
            var amp_2 = parameters[4];
            var phi_2 = parameters[5];
            var amp_3 = parameters[6];
            var phi_3 = parameters[7];
            var amp_4 = parameters[8];
            var phi_4 = parameters[9];

            // The reading is modelled as an offset plus the arc length (radius × angle) divided by
            // the encoder resolution, plus sine harmonics of orders 1 to 4 that absorb periodic
            // deviations.
            Func<double, double> func = (step) =>
            readingOffset + (stepToTau(step)) * radius / encoderResolution_um
            + amp * Math.Sin(stepToTau(step) + phi)
            + amp_2 * Math.Sin(2 * stepToTau(step) + phi_2)
            + amp_3 * Math.Sin(3 * stepToTau(step) + phi_3) + amp_4 * Math.Sin(4 * stepToTau(step) + phi_4);

            return CreateVector.DenseOfArray(xValues.Select(func).ToArray());
        }
    }

    public static class RotationEncoderDisc_DataHelper
    {
        public static List<(uint step, uint reading)> MakeContinuousData(List<(uint step, uint reading)> rawData)
        {
            // Readings equal to 0 are excluded when the extremes are found. If every reading is 0
            // or the list is empty, Min throws.
            var smallestReading = rawData.Where(x => x.reading != 0).Min(x => x.reading);
            var indexOfSmallestReading = rawData.FindIndex(x => x.reading == smallestReading);

            var maxReading = rawData.Where(x => x.reading != 0).Max(x => x.reading);

            var continuousData = new List<(uint step, uint reading)>();

            // Walks once around the list starting at the smallest reading and wraps with the
            // modulo. It stops at the first occurrence of the largest reading. For the readings
            // [30, 40, 0, 10, 20], it collects 10, 20, 30 and 40.
            for (var i = indexOfSmallestReading; i < indexOfSmallestReading + rawData.Count; i++)
            {
                var index = i % rawData.Count;
                continuousData.Add(rawData[index]);

                if (rawData[index].reading == maxReading)
                {
                    break;
                }
            }
            return continuousData;
        }

        public static (double[] xValues, double[] yValues) Ignore_FirstAndLast10mm_AndMakeContinuousSteps(List<(uint step, uint reading)> values)
        {
            const int StepsFor10mm = 25000;
            const int IgnoredReadingsAtEachEnd = 6;

            // Drops six samples at each end, so 20 samples leave 8. Fewer than 12 samples give a
            // negative Take, which yields nothing.
            var ignoreFirstTenthAndLastTenth = values.Skip(IgnoredReadingsAtEachEnd).Take(values.Count - 2 * IgnoredReadingsAtEachEnd).Select(x => (double)x.reading).ToArray();
            // Replaces the real steps with evenly spaced values 25000 apart, so 8 readings get x =
            // 0, 25000, …, 175000.
            var stepsReducedByTenMillimeter = Enumerable.Range(0, ignoreFirstTenthAndLastTenth.Count()).Select(x => (double)x * StepsFor10mm).ToArray();

            return (stepsReducedByTenMillimeter, ignoreFirstTenthAndLastTenth);
        }

        public static void ThrowWhenEncoderDataIsUnexpected(List<(uint step, uint reading)> continuousData)
        {
            // At least three samples are required.
            if (continuousData.Count <= 2)
            {
                throw new UnexpectedEncoderReadingDataException("No Sensor-Reading Values to evaluate");
            }

            if (continuousData.Any(x => x.reading == 0))
            {
                throw new UnexpectedEncoderReadingDataException("Invalid Sensor-Reading Values found in Encoder Data. Try to re-align the Sensor");
            }

            // Rejects equal neighbours as well as decreasing ones.
            for (var i = 1; i < continuousData.Count; i++)
            {
                if (continuousData[i].reading <= continuousData[i - 1].reading)
                {
                    throw new UnexpectedEncoderReadingDataException("Sensor-Reading Values are not strictly increasing.");
                }
            }
        }
    }
}
