/*
 * Converts stepper motor steps to grating angle and back, using the EEPROM parameters. Angle to
 * steps is a closed form: add the grating offset, subtract a sine error, then scale by the gear
 * ratio. Steps to angle has no closed form, so it is found by bisection on that expression. The
 * constructor stores the two directions as the base object's function and inverted_function.
 */
using MathNet.Numerics.RootFinding;

namespace ElvoTra.SpectrographMath
{
    public class StepsToGratingAngleFunction_EEPROMImplementation : FunctionObject<UHTSRotationCorrectionParameters_EEPROMImplementation>
    {
        public StepsToGratingAngleFunction_EEPROMImplementation(UHTSRotationCorrectionParameters_EEPROMImplementation parameters)
                : base(parameters)
        {
            function = x => StepsToAngle(x);
            inverted_function = x => AngleToSteps(x);
        }

        private double AngleToSteps(double aAngleRad)
        {
            var angle = aAngleRad + (double)(PhysicalProperty)Parameters.GratingOffset;

            // The sine argument is the phase plus the angle, multiplied by the number of worm
            // wheel rotations per turret rotation.
            var anAngleMinusJ3Correction = angle
                - (Parameters.SinusError.Amplitude_Rad * System.Math.Sin((Parameters.SinusError.Phase_Rad + angle) * Parameters.RotationSteps.WormWheelRotationsForOneTurretRotation));

            return anAngleMinusJ3Correction
                * Parameters.RotationSteps.StepsForOneWormWheelRotation
                * Parameters.RotationSteps.WormWheelRotationsForOneTurretRotation
                / 2 / System.Math.PI;
        }

        /// <summary>
        /// Bisection searches [-2π, 2π] to 1e-9 in at most 100 iterations, so the wanted angle must
        /// lie inside that bracket.
        /// </summary>
        private double StepsToAngle(double aSteps)
        {
            // return the aAngle, where aSteps = AngleToSteps(aAngle)
            return Bisection.FindRoot(aAngle => AngleToSteps(aAngle) - aSteps, -2 * System.Math.PI, 2 * System.Math.PI, 1e-9, 100);
        }
    }
}
