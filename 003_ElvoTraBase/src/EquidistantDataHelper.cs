/*
 * Resamples spectra onto evenly spaced wavenumber grids. CreateEquidistantInfo converts nanometre
 * x values to wavenumbers, fits a cubic spline and picks a grid with a Calculate method. It then
 * samples the spline at every grid point and returns the grid as a start and step plus the float
 * samples. The Calculate methods only work out a grid (first value, last value, spacing and point
 * count) and read the first and last elements as minimum and maximum.
 * ThrowParseExceptionIfEquidistantNotPossible reruns the whole path as a validity check.
 */
using System;
using System.Linq;
using static ElvoTra.Base.MathStatistics;

namespace ElvoTra.Base
{
    public static class EquidistantDataHelper
    {
        /// <summary>
        /// Grid description; for one-element input DataSpacing is 0 and NewArraySize is 1.
        /// </summary>
        public record Result(double FirstValue, double LastValue, double DataSpacing, int NewArraySize);

        public class EquidistantInfo
        {
            public readonly LinearStepsTransformation Trans;
            public readonly float[] YData;

            public EquidistantInfo(LinearStepsTransformation trans, float[] yData)
            {
                Trans = trans;
                YData = yData;
            }
        }

        public static EquidistantInfo CreateEquidistantInfo(float[] aYData, double[] aXDataNanometer, double aExcitationWavelength)
        {
            var masking = WavenumberConverter.NanometerToWavenumberTakeOnlyCorrectWavenumbers(aYData, aXDataNanometer, aExcitationWavelength);
            double[] yData = Array.ConvertAll<float, double>(masking.YData, x => x);
            CubicSplineInterpolationXY csi = new CubicSplineInterpolationXY(masking.XDataWavenumber, yData);

            // The grid is chosen from the spline's own x array, so only the x values kept by the
            // wavenumber conversion count.
            var calculatedResult = CalculateSmallestDeltaLimitedAlignmentPow2(csi.XArray);

            double firstWavenumber = calculatedResult.FirstValue;
            int newArraySize = calculatedResult.NewArraySize;
            double newSpacing = calculatedResult.DataSpacing;

            LinearStepsTransformation trans = new LinearStepsTransformation(firstWavenumber, newSpacing);
            float[] interpolatedData = new float[newArraySize];
            for (int i = 0; i < newArraySize; i++)
            {
                // Each point is computed as start plus i times spacing rather than by repeated
                // addition.
                double temp = firstWavenumber + newSpacing * (double)i;
                double newRamanData = csi.Interpolate(temp);
                interpolatedData[i] = MathBasics.SafeDoubleToFloat(newRamanData);
            }

            return new EquidistantInfo(trans, interpolatedData);
        }

        /// <summary>
        /// Rebuilds the x axis from StartX by adding StepX once per point; aNumValues of 0 gives an
        /// empty array.
        /// </summary>
        public static double[] GetXDataWavenumbers(LinearStepsTransformation aTrans, int aNumValues)
        {
            double[] ramanData = new double[aNumValues];
            double wnNew = aTrans.StartX;

            for (int i = 0; i < aNumValues; i++)
            {
                ramanData[i] = wnNew;
                wnNew += aTrans.StepX;
            }

            return ramanData;
        }

        /// <summary>
        /// Spacing is the smallest delta divided by the factor, so factors below 1 are rejected.
        /// Empty input or a zero smallest delta throws.
        /// </summary>
        public static Result CalculateOversampling(double[] aData, double aOversamplingFactor)
        {
            if (aOversamplingFactor < 1)
                throw new ArgumentException("Oversampling Factor must be >= 1.0 !");

            int orgDataSize = aData.Length;
            if (orgDataSize == 0)
                throw new ArgumentException("Data Array is empty");

            if (orgDataSize == 1)// When orgDataSize == 1 than the proposed result will be the one value of the original data. 
                return new Result(aData[0], aData[0], 0, 1);

            double oversampledMinData = aData[0];
            double oversampledMaxData = aData[orgDataSize - 1];

            double smallestDelta = MathStatistics.GetSmallestDelta(aData);
            if (smallestDelta == 0)
                throw new ArgumentException("Data Array smallest delta too small");
            double proposedDataSpacing = smallestDelta / aOversamplingFactor;
            // Truncation keeps the last point at or below the maximum. If GetSmallestDelta gives 1
            // for data 0, 1, 3 with factor 2, the spacing is 0.5 and the size is (int)(3 / 0.5) +
            // 1 = 7.
            int newArraySize = ((int)((oversampledMaxData - oversampledMinData) / proposedDataSpacing) + 1);

            return new Result(oversampledMinData, oversampledMaxData, proposedDataSpacing, newArraySize);
        }
        /// <summary>
        /// The first value is the minimum rounded up to a multiple of aAlignment, and the last is
        /// the maximum rounded down. For data from 101.3 to 498.7 with alignment 0.5, this gives
        /// 101.5, 498.5 and 795 points.
        /// </summary>
        public static Result CalculateCustomAlignmentPow2(double[] aData, double aAlignment)
        {
            int orgDataSize = aData.Length;
            if (orgDataSize == 0)
                throw new ArgumentException("Data Array is empty");

            if (orgDataSize == 1)
                return new Result(aData[0], aData[0], 0, 1);

            double dataMinOrg = aData[0];
            double dataMaxOrg = aData[orgDataSize - 1];

            double cleanDataMax = Math.Ceiling(dataMinOrg / aAlignment) * aAlignment;
            double cleanDataMin = Math.Floor(dataMaxOrg / aAlignment) * aAlignment;

            double resultFirstValue = cleanDataMax;
            double resultLastValue = cleanDataMin;
            double resultDataSpacing = aAlignment;
            // With no multiple between minimum and maximum the count collapses: for data 0.1 to
            // 0.4 and alignment 1, the first value is 1, the last is 0 and the size is 0.
            int resultNewArraySize = ((int)((cleanDataMin - cleanDataMax) / aAlignment) + 1);

            return new Result(resultFirstValue, resultLastValue, resultDataSpacing, resultNewArraySize);
        }

        public static Result CalculateSmallestDeltaAlignmentPow2(double[] Data)
        {
            int orgDataSize = Data.Length;
            if (orgDataSize == 0)
                throw new ArgumentException("Data Array is empty");

            if (orgDataSize == 1)
                return new Result(Data[0], Data[0], 0, 1);

            double dataDelta = Math.Abs(MathStatistics.GetSmallestDelta(Data));

            if (dataDelta < 1e-10)
                throw new ArgumentException("Data Array smallest delta too small");

            // Alignment is the largest power of two not above the delta: a delta of 3 gives 2, and
            // a delta of 0.3 gives 0.25.
            double alignment = Math.Pow(2, Math.Floor(Math.Log(dataDelta, 2.0)));
            return CalculateCustomAlignmentPow2(Data, alignment);
        }

        public static Result CalculateSmallestDeltaLimitedAlignmentPow2(double[] Data)
        {
            int orgDataSize = Data.Length;
            if (orgDataSize == 0)
                throw new ArgumentException("Data Array is empty");

            if (orgDataSize == 1)
                return new Result(Data[0], Data[0], 0, 1);

            var deltas = MathStatistics.GetMinMaxDelta(Data);
            if (deltas.Min < 1e-10)
                throw new SmallestDeltaTooSmallException("Data Array smallest delta too small:\nMin Delta: " + deltas.Min.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\nIndex of Minimum: " + deltas.IndexMin.ToString());

            double dataDelta = deltas.Min;

            // Uneven spacing widens the step. A minimum of 0.8 and a maximum of 3.0 have a ratio
            // of 3.75, so the delta becomes 1.0 and the alignment 1.
            if (deltas.Max / deltas.Min > 3)
                dataDelta = deltas.Max / 3;

            double alignment = Math.Pow(2, Math.Floor(Math.Log(dataDelta, 2.0)));

            // The alignment never drops below 0.5. A minimum of 0.3 with a maximum of 0.6 would
            // give 0.25, which is raised to 0.5.
            if (alignment < 0.5)
                alignment = 0.5;

            return CalculateCustomAlignmentPow2(Data, alignment);
        }


        /// <summary>
        /// Runs the full resampling and discards the result. Only spline spacing errors and
        /// SmallestDeltaTooSmallException become ElvoTraParseException with the same message; other
        /// exceptions pass through unchanged.
        /// </summary>
        internal static void ThrowParseExceptionIfEquidistantNotPossible(float[] aYData, double[] aXData, double aExcitationWavelength)
        {
            try
            {
                CreateEquidistantInfo(aYData, aXData, aExcitationWavelength);
            }
            catch (Exception ex) when (ex is CubicSplineInterpolationXY.CubicSplineDataSpacingException || ex is SmallestDeltaTooSmallException)
            {
                throw new ElvoTraParseException(ex.Message);
            }
        }


    }
}
