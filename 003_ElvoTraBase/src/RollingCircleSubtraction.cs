using System;
using System.Linq;

namespace ElvoTra.Base
{
    /// <summary>
    /// Background estimation by rolling a circle (an ellipse once the height is scaled) along the
    /// underside of a spectrum: the background is the highest the shape's top reaches at each point
    /// without crossing the data (a grey-value opening). Peaks narrower than the shape stay above
    /// the background, broad fluorescence goes into it.
    /// </summary>
    public class RollingCircleSubtraction
    {
        private readonly int numValues;
        private readonly int radius;
        private readonly bool smooth;
        private readonly bool relativeHeight;
        private readonly float heightFactor;

        /// <param name="aRadius">Half width of the circle in points.</param>
        /// <param name="aSmooth">Smooths the background with a running mean of a quarter radius before it is subtracted.</param>
        /// <param name="aRelativeHeight">The circle height is aHeightFactor times the data's value range; otherwise aHeightFactor times the radius.</param>
        public RollingCircleSubtraction(int aNumValues, int aRadius, bool aSmooth, bool aRelativeHeight, float aHeightFactor)
        {
            numValues = aNumValues;
            radius = Math.Max(1, aRadius);
            smooth = aSmooth;
            relativeHeight = aRelativeHeight;
            heightFactor = aHeightFactor;
        }

        public void DoFilter(float[] aInput, float[] aBackgroundFreeOutput, float[] aBackgroundOutput)
        {
            if (aInput.Length != numValues)
                throw new ArgumentException("Input length (" + aInput.Length + ") differs from the filter length (" + numValues + ")");
            if (numValues == 0)
                return;

            double height = relativeHeight ? heightFactor * (aInput.Max() - aInput.Min()) : heightFactor * radius;
            var shape = new double[2 * radius + 1];
            for (int d = -radius; d <= radius; d++)
                shape[d + radius] = height * Math.Sqrt(1d - (double)d * d / ((double)radius * radius));

            // Lowest centre height at which the shape still touches the data from below.
            var centre = new double[numValues];
            for (int j = 0; j < numValues; j++)
            {
                double min = double.MaxValue;
                for (int k = Math.Max(0, j - radius); k <= Math.Min(numValues - 1, j + radius); k++)
                    min = Math.Min(min, aInput[k] - shape[k - j + radius]);
                centre[j] = min;
            }

            var background = new double[numValues];
            for (int i = 0; i < numValues; i++)
            {
                double max = double.MinValue;
                for (int j = Math.Max(0, i - radius); j <= Math.Min(numValues - 1, i + radius); j++)
                    max = Math.Max(max, centre[j] + shape[i - j + radius]);
                background[i] = max;
            }

            if (smooth)
            {
                int half = Math.Max(1, radius / 4);
                var smoothed = new double[numValues];
                for (int i = 0; i < numValues; i++)
                {
                    int from = Math.Max(0, i - half), to = Math.Min(numValues - 1, i + half);
                    double sum = 0;
                    for (int k = from; k <= to; k++)
                        sum += background[k];
                    smoothed[i] = Math.Min(sum / (to - from + 1), aInput[i]);
                }
                background = smoothed;
            }

            for (int i = 0; i < numValues; i++)
            {
                aBackgroundOutput[i] = (float)background[i];
                aBackgroundFreeOutput[i] = aInput[i] - (float)background[i];
            }
        }

        /// <summary>
        /// Returns the spectrum less its background; the radius is given in wavenumbers and
        /// converted to points with the step width of the x axis.
        /// </summary>
        public static float[] CalculateByWavenumberRadius(float[] aData, double aRadiusWavenumbers, double aStepX, bool aSmooth)
        {
            return calculate(aData, aRadiusWavenumbers, aStepX, aSmooth).BackgroundFree;
        }

        /// <summary>
        /// Returns the background (offset) itself.
        /// </summary>
        public static float[] CalculateOffsetByWavenumberRadius(float[] aData, double aRadiusWavenumbers, double aStepX, bool aSmooth)
        {
            return calculate(aData, aRadiusWavenumbers, aStepX, aSmooth).Background;
        }

        private static (float[] BackgroundFree, float[] Background) calculate(float[] aData, double aRadiusWavenumbers, double aStepX, bool aSmooth)
        {
            int radiusPoints = Math.Max(1, (int)Math.Round(aRadiusWavenumbers / Math.Abs(aStepX)));
            var backgroundFree = new float[aData.Length];
            var background = new float[aData.Length];
            new RollingCircleSubtraction(aData.Length, radiusPoints, aSmooth, true, 0.01f).DoFilter(aData, backgroundFree, background);
            return (backgroundFree, background);
        }
    }
}
