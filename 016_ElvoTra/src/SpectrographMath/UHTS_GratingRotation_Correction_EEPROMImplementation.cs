/*
 * Adapts the EEPROM steps-to-angle function to the rotation correction interface. Step positions
 * become an Angle by the numeric bisection solve, and angles become step positions by the closed
 * form. The EEPROM fit model creates a new instance on each evaluation.
 */
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
    internal class UHTS_GratingRotation_Correction_EEPROMImplementation : IUHTSRotationCorrectionCalculator
    {
        private readonly StepsToGratingAngleFunction_EEPROMImplementation StepsToAngleFunction;

        public UHTS_GratingRotation_Correction_EEPROMImplementation(UHTSRotationCorrectionParameters_EEPROMImplementation rotationCorrectionParameters)
        {
            StepsToAngleFunction = new StepsToGratingAngleFunction_EEPROMImplementation(rotationCorrectionParameters);
        }

        Angle IUHTSRotationCorrectionCalculator.GetGratingRotation_FromStepperMotorPosition(int aStepPosition)
        {
            // Each call runs a bisection root search with at most 100 evaluations of the closed
            // form.
            return Angle.FromRad(StepsToAngleFunction.CalculateFunctionValue(aStepPosition));
        }

        double IUHTSRotationCorrectionCalculator.GetStepperMotorPosition_FromActualGratingRotation(Angle aGratingRotation)
        {
            // This direction is direct, so the returned step count can be fractional.
            return StepsToAngleFunction.CalculateInverseFunctionValue((double)(PhysicalProperty)aGratingRotation);
        }
    }
}
