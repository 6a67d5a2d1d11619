/*
 * Bundles the positioner, Z stepper, autofocus, true-surface, sequencer, microscope-state and
 * laser interfaces that a spectrum measurement needs into one object. The constructor rejects any
 * null argument, and the get-only properties keep each reference fixed after construction.
 */
using System;
using ElvoTra.COM.MCA.Laser;
using ElvoTra.COM.MCA.MicroscopeState;
using ElvoTra.COM.Positioner;
using ElvoTra.COM.Sequencer;
using ElvoTra.COM.Sequencer.Autofocus;
using ElvoTra.COM.Sequencer.SingleSpectrum;

namespace ElvoTra.ParticleScout.Measurement
{
    public class SpectrumMeasurementDependencies
    {
        public SpectrumMeasurementDependencies(IGlobalPositionXYMover aPositioner, ISpectralAutofocus aAutoFocus,
            IZStepper aZStepper, ISingleSpectrumSequencer aSpectrumSequencer,
            IMicroscopeStateControl aMicroscopeStateSetter,
            ILaserControl aLaserControl, IManualTrueSurface aManualTrueSurface)
        {
            // The null checks run in assignment order, not parameter order, and the first null
            // throws. For example, if both aAutoFocus and aZStepper are null, the exception names
            // aZStepper.
            Positioner = aPositioner ?? throw new ArgumentNullException(nameof(aPositioner));
            ZStepper = aZStepper ?? throw new ArgumentNullException(nameof(aZStepper));
            AutoFocus = aAutoFocus ?? throw new ArgumentNullException(nameof(aAutoFocus));
            SpectrumSequencer = aSpectrumSequencer ?? throw new ArgumentNullException(nameof(aSpectrumSequencer));
            MicroscopeStateSetter = aMicroscopeStateSetter ?? throw new ArgumentNullException(nameof(aMicroscopeStateSetter));
            LaserControl = aLaserControl ?? throw new ArgumentNullException(nameof(aLaserControl));
            ManualTrueSurface = aManualTrueSurface ?? throw new ArgumentNullException(nameof(aManualTrueSurface));
        }

        /// <summary>
        /// Get-only, so these properties are set only by the constructor and are never null
        /// afterwards.
        /// </summary>
        public IGlobalPositionXYMover Positioner { get; }
        public IZStepper ZStepper { get; }
        public ISpectralAutofocus AutoFocus { get; }
        public IManualTrueSurface ManualTrueSurface { get; }
        public ISingleSpectrumSequencer SpectrumSequencer { get; }
        public IMicroscopeStateControl MicroscopeStateSetter { get; }
        public ILaserControl LaserControl { get; }
    }
}
