/*
 * Adapts StepsToGratingAngleFunction to the rotation correction interface. A step position becomes
 * an Angle through the function value, and a grating Angle becomes a step position through the
 * inverse. The step position is returned as a double and is not rounded here.
 */
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
    public class UHTS_GratingRotation_Correction : IUHTSRotationCorrectionCalculator
    {
        private readonly StepsToGratingAngleFunction RotationCorrectionFunction;

        ///<param name="correctionParameters"> if null, no correction is applied </param>
        public UHTS_GratingRotation_Correction(UHTSRotationCorrectionParameters correctionParameters, UHTSRotationSteps rotationSteps)
        {
            RotationCorrectionFunction = new StepsToGratingAngleFunction(correctionParameters, rotationSteps);
        }

        Angle IUHTSRotationCorrectionCalculator.GetGratingRotation_FromStepperMotorPosition(int aStepPosition)
        {
            return Angle.FromRad(RotationCorrectionFunction.CalculateFunctionValue(aStepPosition));
        }

        double IUHTSRotationCorrectionCalculator.GetStepperMotorPosition_FromActualGratingRotation(Angle aGratingRotation)
        {
            // The Angle is cast to its raw double before the inverse is evaluated, so the result
            // can be a fractional step count.
            return RotationCorrectionFunction.CalculateInverseFunctionValue((double)(PhysicalProperty)aGratingRotation);
        }
    }
}
