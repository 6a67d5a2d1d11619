/*
 * Immutable inputs for the EEPROM rotation model: a grating offset kept as an Angle, the gear step
 * counts, and a sine error given by amplitude and phase in radians.
 * StepsToGratingAngleFunction_EEPROMImplementation adds the offset to the angle, multiplies the
 * sine by the amplitude, and shifts the sine argument by the phase.
 */
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
    public class UHTSRotationCorrectionParameters_EEPROMImplementation : FunctionParameters
    {
        public readonly Angle GratingOffset;
        public readonly UHTSRotationSteps RotationSteps;
        public readonly SinusError_EEPROMImplementation SinusError;

        public UHTSRotationCorrectionParameters_EEPROMImplementation(double gratingOffsetRad, UHTSRotationSteps rotationSteps, SinusError_EEPROMImplementation sinusError)
        {
            // Radians are wrapped as an Angle here; the step function casts the value back to
            // double before adding it.
            GratingOffset = Angle.FromRad(gratingOffsetRad);
            RotationSteps = rotationSteps;
            SinusError = sinusError;
        }
    }

    public class SinusError_EEPROMImplementation
    {
        public readonly double Amplitude_Rad;
        public readonly double Phase_Rad;

        public SinusError_EEPROMImplementation(double amplitude_Rad, double phase_Rad)
        {
            Amplitude_Rad = amplitude_Rad;
            Phase_Rad = phase_Rad;
        }
    }
}
