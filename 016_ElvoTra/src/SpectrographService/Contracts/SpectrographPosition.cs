/*
 * Serializable position records: the base holds the center wavelength, and the UHTS subclass adds
 * a stepper position set beside it in the constructor. Both keep their values in readonly fields.
 */
using System;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrographService.Contracts
{
    [Serializable]
    public class SpectrographPosition
    {
        public readonly Wavelength CenterWavelength;
        public SpectrographPosition(Wavelength centerWavelength)
        {
            CenterWavelength = centerWavelength;
        }
    }

    [Serializable]
    public class UHTSSpectrographPosition : SpectrographPosition
    {
        public readonly int StepperPosition;
        public UHTSSpectrographPosition(Wavelength centerWavelength, int stepperPosition) : base(centerWavelength)
        {
            StepperPosition = stepperPosition;
        }
    }
}
