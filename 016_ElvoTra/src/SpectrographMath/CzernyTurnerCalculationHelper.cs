/*
 * Converts between grating rotation angle, center wavelength, detector position and the wavelength
 * seen there, using the grating equation with the fixed angle Gamma split evenly around the
 * rotation angle. The forward formulas are closed-form. Going back from a wavelength at a detector
 * position to the center wavelength is solved by bisection over the allowed rotation range.
 * Detector positions in mm become an off-axis angle through the focal length and the detector tilt
 * Delta. Unreachable combinations raise InvalidSpectrographPositionException.
 */
using MathNet.Numerics;
using MathNet.Numerics.RootFinding;
using System;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
    public static class CzernyTurnerCalculationHelper
    {
        /// <summary>
        /// Inverts λ = (d/m)·2·sinψ·cos(γ/2) for ψ. Example: LineDistance_nm 1000, γ 0, order 1 and
        /// λ 500 give asin(0.25) ≈ 0.2527 rad. If the argument exceeds 1 in magnitude, Math.Asin
        /// returns NaN instead of throwing.
        /// </summary>
        public static double GetGratingRotationAngleForCenterWavelength(Wavelength aCenterWavelength, CzernyTurnerSpectrographOpticalProperties spectrographProperties, int DiffractionOrder = 1)
            => System.Math.Asin(DiffractionOrder * (float)(PhysicalProperty)aCenterWavelength / (2d * spectrographProperties.Grating.LineDistance_nm * System.Math.Cos((double)(PhysicalProperty)spectrographProperties.Gamma / 2d)));

        /// <summary>
        /// Forward form of the same relation; division binds first, so the 0.2527 rad example gives
        /// 1000·2·0.25 = 500 again.
        /// </summary>
        public static double GetCenterWavelengthForGratingRotationAngle(double aGratingRotationAngle, CzernyTurnerSpectrographOpticalProperties spectrographProperties, int DiffractionOrder = 1)
            => spectrographProperties.Grating.LineDistance_nm / DiffractionOrder * 2d * System.Math.Sin(aGratingRotationAngle) * System.Math.Cos((double)(PhysicalProperty)spectrographProperties.Gamma / 2d);

        /// <summary>
        /// Same conversion with grating and Gamma passed separately; Gamma is a raw angle value
        /// here, not an Angle.
        /// </summary>
        public static double GetGratingRotationAngleForCenterWavelength(Wavelength aCenterWavelength, GratingGroovesPerMM Grating, double Gamma, int DiffractionOrder = 1)
            => System.Math.Asin(DiffractionOrder * (float)(PhysicalProperty)aCenterWavelength / (2d * Grating.LineDistance_nm * System.Math.Cos(Gamma / 2d)));

        public static double GetCenterWavelengthForGratingRotationAngle(double aGratingRotationAngle, GratingGroovesPerMM Grating, double Gamma, int DiffractionOrder = 1)
            => Grating.LineDistance_nm / DiffractionOrder * 2d * System.Math.Sin(aGratingRotationAngle) * System.Math.Cos(Gamma / 2d);

        /// <summary>
        /// Evaluates the grating equation with incidence ψ − γ/2 and diffraction ψ + γ/2 + ξ. At
        /// detector position 0, ξ is 0 and the sum of sines reduces to 2·sinψ·cos(γ/2), so the
        /// center wavelength comes back unchanged.
        /// </summary>
        public static Wavelength GetWavelengthAtDetectorPositionForCenterWavelength(double aDetectorPos_mm, Wavelength aCenterWavelength, CzernyTurnerSpectrographOpticalProperties spectrographProperties, int DiffractionOrder = 1)
        {
            var gratingRotationAngle = GetGratingRotationAngleForCenterWavelength(aCenterWavelength, spectrographProperties, DiffractionOrder);
            var offAxisAngle = GetOffAxisAngleForDetectorPosition(aDetectorPos_mm, spectrographProperties);
            return new Wavelength(spectrographProperties.Grating.LineDistance_nm / DiffractionOrder
                                  * (System.Math.Sin(gratingRotationAngle - (float)(PhysicalProperty)spectrographProperties.Gamma / 2f)
                                   + System.Math.Sin(gratingRotationAngle + (float)(PhysicalProperty)spectrographProperties.Gamma / 2f + offAxisAngle)));
        }

        public static Wavelength GetCenterWavelengthForWavelengthAtDetectorPosition(Wavelength aWavelength, double aDetectorPos_mm, CzernyTurnerSpectrographOpticalProperties spectrographProperties, int DiffractionOrder = 1)
        {
            var xi = GetOffAxisAngleForDetectorPosition(aDetectorPos_mm, spectrographProperties);
            var gamma_2 = (double)(PhysicalProperty)spectrographProperties.Gamma / 2d;
            var lineDistance_Div_DiffractionOrder = spectrographProperties.Grating.LineDistance_nm / DiffractionOrder;
            // Bisection needs a bracket; the allowed rotation range ±(π/2 − γ/2 − 8°) is used, so
            // a wavelength reachable only outside it is not found.
            var minimumAngle = MinimumAllowedGratingRotationAngle(spectrographProperties);
            var maximumAngle = MaximumAllowedGratingRotationAngle(spectrographProperties);
            try
            {
                // Searches for the ψ at which this detector position shows the requested
                // wavelength, with accuracy 1e-6 and at most 100 iterations. It then converts that
                // ψ to the center wavelength that produces it.
                var gratingRotationAngle = Bisection.FindRoot(
                    aPsi => lineDistance_Div_DiffractionOrder * (System.Math.Sin(aPsi - gamma_2) + System.Math.Sin(aPsi + gamma_2 + xi)) - aWavelength.Value,
                    minimumAngle,
                    maximumAngle,
                    1e-6,
                    100);
                return new Wavelength(GetCenterWavelengthForGratingRotationAngle(gratingRotationAngle, spectrographProperties, DiffractionOrder));
            }
            catch (NonConvergenceException ex)
            {
                // A failed bracket or failed convergence is reported as an unreachable position,
                // with the solver message appended.
                throw new InvalidSpectrographPositionException($"Wavelength {aWavelength} at position {aDetectorPos_mm} is not possible. {ex}");
            }
        }

        /// <summary>
        /// Solves the grating equation for the diffraction angle and subtracts ψ + γ/2 to get ξ. It
        /// then inverts ξ = atan(x·cosδ / (f + x·sinδ)) to x = f·tanξ / (cosδ − tanξ·sinδ).
        /// </summary>
        public static double GetDetectorPosition_mm_ForWavelengthAndCenterWavelength(Wavelength aWavelength, Wavelength aCenterWavelength, CzernyTurnerSpectrographOpticalProperties spectrographProperties, int DiffractionOrder = 1)
        {
            var gratingRotationAngle = GetGratingRotationAngleForCenterWavelength(aCenterWavelength, spectrographProperties, DiffractionOrder);
            var gamma_2 = (double)(PhysicalProperty)spectrographProperties.Gamma / 2d;
            var diffractionOrder_Div_LineDistance = DiffractionOrder / spectrographProperties.Grating.LineDistance_nm;
            try
            {
                var sinArgument = diffractionOrder_Div_LineDistance * (double)(PhysicalProperty)aWavelength - System.Math.Sin(gratingRotationAngle - gamma_2);
                // Outside [−1, 1] there is no diffraction angle; this throw is caught below and
                // rewrapped like any exception raised inside the try block.
                if (System.Math.Abs(sinArgument) > 1d)
                {
                    throw new ArgumentOutOfRangeException($"asin({sinArgument}) cannot work");
                }
                var offAxisAngle = System.Math.Asin(sinArgument) - gratingRotationAngle - gamma_2;
                return System.Math.Tan(offAxisAngle) * spectrographProperties.FocalLength
                       / (System.Math.Cos((double)(PhysicalProperty)spectrographProperties.Delta) - System.Math.Tan(offAxisAngle) * System.Math.Sin((double)(PhysicalProperty)spectrographProperties.Delta));
            }
            catch (Exception ex)
            {
                throw new InvalidSpectrographPositionException($"Wavelength {aWavelength} with Center Wavelength {aCenterWavelength} is not on Detector. {ex}");
            }
        }

        public static double MaximumAllowedGratingRotationAngle(CzernyTurnerSpectrographOpticalProperties spectrographProperties)
            => MaximumAllowedGratingRotationAngle((double)(PhysicalProperty)spectrographProperties.Gamma);

        /// <summary>
        /// Keeps an 8° margin from the quarter turn. With γ = 25° the limit is 90° − 12.5° − 8° =
        /// 69.5°, and the minimum is its negative.
        /// </summary>
        public static double MaximumAllowedGratingRotationAngle(double aGamma)
            => System.Math.PI / 2d - aGamma / 2d - (double)(PhysicalProperty)GratingAngleSecurity;

        public static double MinimumAllowedGratingRotationAngle(CzernyTurnerSpectrographOpticalProperties spectrographProperties)
            => -1d * MaximumAllowedGratingRotationAngle((double)(PhysicalProperty)spectrographProperties.Gamma);

        public static double MinimumAllowedGratingRotationAngle(double aGamma)
            => -1d * MaximumAllowedGratingRotationAngle(aGamma);

        /// <summary>
        /// With δ = 0, f = 300 and x = 10 this gives atan(10/300) ≈ 0.0333 rad.
        /// </summary>
        private static double GetOffAxisAngleForDetectorPosition(double aDetectorPos_mm, CzernyTurnerSpectrographOpticalProperties spectrographProperties)
            => System.Math.Atan(aDetectorPos_mm * System.Math.Cos((double)(PhysicalProperty)spectrographProperties.Delta)
                                / (spectrographProperties.FocalLength + aDetectorPos_mm * System.Math.Sin((double)(PhysicalProperty)spectrographProperties.Delta)));

        private static readonly Angle GratingAngleSecurity = Angle.FromDegrees(8);
    }
}
