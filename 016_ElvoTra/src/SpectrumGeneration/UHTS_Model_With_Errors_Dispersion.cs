/*
 * Dispersion model for a UHTS spectrograph that includes hardware errors. The stepper position of
 * a UHTSSpectrographPosition is turned into a grating angle by the rotation correction. The
 * off-axis correction then maps wavelength and detector position in mm to each other for that
 * angle, and the converter maps µm to pixels. Both directions use diffraction order 1 and reject
 * other position types.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrumGeneration
{
    public class UHTS_Model_With_Errors_Dispersion : ISpectralDispersion
    {
        private readonly IUHTSRotationCorrectionCalculator HardwareRotationError;
        private readonly IUHTSOffAxisCorrectionCalculator OffAxisError;

        private readonly GratingGroovesPerMM Grating;
        private readonly Angle Gamma;

        /// <summary>
        /// Error-free variant with no sine error and zero field distortion. It has a single focal
        /// length and a zero pixel shift, each keyed at wavelength 0.
        /// </summary>
        public UHTS_Model_With_Errors_Dispersion(GratingGroovesPerMM grating, double gratingStepOffset, Angle gamma, double focalLength, UHTSRotationSteps rotationSteps)
            : this(grating, gratingStepOffset, gamma, rotationSteps, new SineParameter[] { }, new FieldDistortionError(0, 0),
                  new WavelengthDependentValue[] { new WavelengthDependentValue(new Wavelength(0), focalLength) },
                  new WavelengthDependentValue[] { new WavelengthDependentValue(new Wavelength(0), 0) })
        { }
        // UHTS spectrograph with properties from test measurements and errors
        public UHTS_Model_With_Errors_Dispersion(GratingGroovesPerMM grating, double gratingStepOffset, Angle gamma,
            UHTSRotationSteps rotationSteps, IEnumerable<SineParameter> sineError, FieldDistortionError fieldDistortion, IEnumerable<WavelengthDependentValue> focalLengths, IEnumerable<WavelengthDependentValue> pixelshifts)
        {
            HardwareRotationError = new UHTS_GratingRotation_Correction(new UHTSRotationCorrectionParameters(gratingStepOffset, sineError), rotationSteps);
            OffAxisError = new UHTS_OffAxis_Correction(fieldDistortion, focalLengths, pixelshifts);
            this.Grating = grating;
            this.Gamma = gamma;
        }

        double ISpectralDispersion.GetPixelOfWavelength_ForSpectrumGeneration(Wavelength aWavelength,
            SpectrographPosition aSpectrographPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            // Any other SpectrographPosition type is rejected with an ArgumentException.
            if (!(aSpectrographPosition is UHTSSpectrographPosition currentpos)) { throw new System.ArgumentException($"aSpectrographPosition must be of Type {typeof(UHTSSpectrographPosition)}"); }

            Angle currentRotation = HardwareRotationError.GetGratingRotation_FromStepperMotorPosition(currentpos.StepperPosition);
            double detectorPosition_mm = OffAxisError.GetDetectorPosition_mm_ForWavelengthAndGratingAngle(aWavelength, currentRotation, Grating, Gamma, 1);

            // Unlike the fixed-grating mapping, the converter is required here; mm is turned into
            // µm first.
            return PixelToDistanceConverter.OpticalPosition_umToPixel(detectorPosition_mm * 1000);
        }

        IEnumerable<Wavelength> ISpectralDispersion.GetWavelenghtsOfAllPixels_ForSpectrumGeneration(
            SpectrographPosition aSpectrographPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            if (!(aSpectrographPosition is UHTSSpectrographPosition currentpos)) { throw new System.ArgumentException($"aSpectrographPosition must be of Type {typeof(UHTSSpectrographPosition)}"); }
            Angle currentRotation = HardwareRotationError.GetGratingRotation_FromStepperMotorPosition(currentpos.StepperPosition);

            // Pixel to µm to mm to wavelength for every chip pixel, built eagerly as a list.
            return PixelToDistanceConverter.Pixels.Select(px => PixelToDistanceConverter.PixelToOpticalPosition_um(px) / 1000.0).
                Select(optical_pos_mm => OffAxisError.GetWavelengthAtDetectorPositionForGratingAngle(optical_pos_mm, currentRotation, Grating, Gamma, 1)).ToList();
        }
    }
}
