/*
 * Holds a rotation as three radian angles; the factories and the degree properties convert through
 * AngleConverter, and record equality compares the three stored radian values.
 */
namespace ElvoTra.Base
{
    /// <summary>
    /// Rotation about the X (alpha), Y (beta) and Z (gamma) axes, held in radians.
    /// </summary>
    public record RotationAngles(double AlphaRad, double BetaRad, double GammaRad)
    {
        public static RotationAngles FromRad(double aAlphaRad, double aBetaRad, double aGammaRad) => new RotationAngles(aAlphaRad, aBetaRad, aGammaRad);

        /// <summary>
        /// Each angle is converted once here, so the record always stores radians, and the degree
        /// properties below convert back on every read.
        /// </summary>
        public static RotationAngles FromDegrees(double aAlphaDegrees, double aBetaDegrees, double aGammaDegrees)
            => new RotationAngles(AngleConverter.DegreeToRad(aAlphaDegrees), AngleConverter.DegreeToRad(aBetaDegrees), AngleConverter.DegreeToRad(aGammaDegrees));

        public double AlphaDegrees => AngleConverter.RadToDegree(AlphaRad);
        public double BetaDegrees => AngleConverter.RadToDegree(BetaRad);
        public double GammaDegrees => AngleConverter.RadToDegree(GammaRad);
    }
}
