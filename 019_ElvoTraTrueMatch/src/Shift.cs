using System;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Shift correction: tries small shifts of one array along the wavenumber axis and keeps the
    /// one with the best HQI, so a spectrum measured with a slightly different calibration still
    /// matches its reference.
    /// </summary>
    public static class Shift
    {
        /// <summary>
        /// Largest shift tried, in wavenumbers to either side.
        /// </summary>
        public const double MaxShiftWavenumbers = 10;

        /// <summary>
        /// Passed to the HQI function for each tried shift; the function may leave extra results
        /// of its fit in Tag, which the best shift hands on in its Result.
        /// </summary>
        public class HQIInfo
        {
            public double ShiftWavenumbers { get; internal set; }
            public object Tag { get; set; }
        }

        public record Result
        {
            public double BestHQI { get; internal set; }
            public double BestShiftWavenumbers { get; internal set; }
            public object Tag { get; internal set; }
            public string InfoText => "Shift: " + BestShiftWavenumbers.ToStringInvariant("F2") + " 1/cm";
        }

        /// <summary>
        /// Gets a fresh copy of the shifted array, which it may change in place.
        /// </summary>
        public delegate double HQIFunction(float[] aShiftedArray, HQIInfo aHQIInfo);

        /// <summary>
        /// Tries the shifts from -MaxShiftWavenumbers to +MaxShiftWavenumbers in half steps of the
        /// grid; on equal HQIs the smaller shift wins, so an unshifted match stays at zero.
        /// </summary>
        public static Result CalculateBestShift(HQIFunction aCalculateHQI, float[] aArray, LinearStepsTransformation aTransformation)
        {
            double step = Math.Abs(aTransformation.StepX) / 2;
            int numSteps = step > 0 ? (int)Math.Floor(MaxShiftWavenumbers / step) : 0;

            Result best = null;
            for (int k = 0; k <= 2 * numSteps; k++)
            {
                // Order 0, -1, +1, -2, +2 ... so ties keep the smaller shift.
                int n = (k + 1) / 2 * (k % 2 == 1 ? -1 : 1);
                double shift = n * step;
                var info = new HQIInfo { ShiftWavenumbers = shift };
                double hqi = aCalculateHQI(CalculateShiftedArray(aArray, shift, aTransformation), info);
                if (best == null || hqi > best.BestHQI)
                    best = new Result { BestHQI = hqi, BestShiftWavenumbers = shift, Tag = info.Tag };
            }
            return best;
        }

        /// <summary>
        /// Moves the data by aShiftWavenumbers to higher wavenumbers, interpolating linearly
        /// between grid points; points that come from outside the array take the edge value.
        /// </summary>
        public static float[] CalculateShiftedArray(float[] aArray, double aShiftWavenumbers, LinearStepsTransformation aTransformation)
        {
            var result = new float[aArray.Length];
            if (aArray.Length == 0)
                return result;

            double shiftPoints = aTransformation.StepX != 0 ? aShiftWavenumbers / aTransformation.StepX : 0;
            for (int i = 0; i < aArray.Length; i++)
            {
                double source = Math.Max(0, Math.Min(aArray.Length - 1, i - shiftPoints));
                int left = (int)Math.Floor(source);
                int right = Math.Min(left + 1, aArray.Length - 1);
                double fraction = source - left;
                result[i] = (float)(aArray[left] * (1 - fraction) + aArray[right] * fraction);
            }
            return result;
        }
    }
}
