/*
 * Converts a grating motor step position into the grating angle Psi in radians, and back again.
 * The forward direction is linear in the offset-corrected steps plus a sum of sine corrections.
 * The inverse has no closed form, so it is solved by bisection on the forward function. Both are
 * stored in the FunctionObject base as function and inverted_function.
 */
using MathNet.Numerics;
using MathNet.Numerics.RootFinding;
using System;
using System.Linq;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
    public class StepsToGratingAngleFunction : FunctionObject<UHTSRotationCorrectionParameters>
    {
        private readonly UHTSRotationSteps RotationSteps;
        private readonly double RadPerSteps;
        private readonly System.Collections.Generic.IEnumerable<SineFunctionDefinition> SineCorrection;
        public StepsToGratingAngleFunction(UHTSRotationCorrectionParameters parameters, UHTSRotationSteps rotationSteps)
          : base(parameters)
        {
            this.RotationSteps = rotationSteps;
            // Radians per motor step over a full turret turn; for example, 200 steps per
            // worm-wheel turn and 180 worm-wheel turns per turret turn give 2π/36000 ≈ 1.745e-4
            // rad.
            this.RadPerSteps = (Math.PI * 2.0) / (double) this.RotationSteps.StepsForOneWormWheelRotation / (double) this.RotationSteps.WormWheelRotationsForOneTurretRotation;
            // Each parameter's list position sets its order, starting at 1 for index 0.
            this.SineCorrection = this.Parameters.SineCorrections.Select<SineParameter, SineFunctionDefinition>((Func<SineParameter, int, SineFunctionDefinition>) ((sineParam, order) => new SineFunctionDefinition(sineParam, order + 1, rotationSteps.StepsForOneWormWheelRotation))).ToList<SineFunctionDefinition>().AsReadOnly();
            this.function = new Func<double, double>(this.GetPsi_FromSteps);
            this.inverted_function = new Func<double, double>(this.GetSteps_From_Psi);
        }

        private double GetPsi_FromSteps(double AbsoluteSteps)
        {
            double num1 = AbsoluteSteps - this.Parameters.GratingStepOffset;
            // The sine terms take the raw absolute steps, not the offset-corrected value.
            double num2 = this.SineCorrection.Select<SineFunctionDefinition, double>((Func<SineFunctionDefinition, double>) (correction => correction.CalculateFunctionValue(AbsoluteSteps))).Sum();
            return num1 * this.RadPerSteps + num2;
        }

        private double GetSteps_From_Psi(double Psi)
        {
            Func<double, double> doubleOfDouble = (Func<double, double>) (aStepPos => this.function(aStepPos) - Psi);
            int num = this.RotationSteps.StepsForOneWormWheelRotation * this.RotationSteps.WormWheelRotationsForOneTurretRotation;
            // The root is searched over one full turret turn on each side of zero, to 1e-9 within
            // 100 iterations, so Psi must be reachable inside that span.
            return ((Func<Func<double, double>, double, double, double, int, double>) ((aFunction, aLowerBound, aUpperBound, aAccuracy, aMaxIterations) => Bisection.FindRoot(aFunction, aLowerBound, aUpperBound, aAccuracy, aMaxIterations)))(doubleOfDouble, (double) -num, (double) num, 1E-09, 100);
        }
    }
}
