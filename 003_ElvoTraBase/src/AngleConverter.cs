/*
 * Converts angles between radians and degrees, and folds a degree value into the range from 0 up
 * to, but not including, 360.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.Base
{
    public static class AngleConverter
    {
        [ExcludeFromCodeCoverage]
        public static double RadToDegree(double rad) => rad * 180.0 / System.Math.PI;
        [ExcludeFromCodeCoverage]
        public static double DegreeToRad(double degree) => degree * System.Math.PI / 180.0;

        public static double ConvertTo360DegreeRange(double aAngleDegrees)
        {
            while (aAngleDegrees < 0) aAngleDegrees += 360;
            return aAngleDegrees % 360;
        }
    }
}
