/*
 * Maps wavelengths to detector pixels and back for a Czerny–Turner spectrograph. The optics come
 * from CzernyTurnerCalculationHelper and the pixel/µm step comes from the injected converter. The
 * helper works in mm and the converter in µm, so every boundary multiplies or divides by 1000, and
 * diffraction order 1 is passed throughout. The model keeps a current center wavelength, and
 * SetSpectrographPosition changes it only when the grating rotation it needs lies within the
 * helper's allowed range. The converter parameters of the interface methods are ignored in favour
 * of the stored converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrographMath
{
    public class CzernyTurnerSpectrographModel : ISpectrographPositioning
    {
        private readonly IOpticalRangeToPixelConversion PixelToDistanceConverter;
        private readonly GratingGroovesPerMM Grating;
        private readonly double FocalLength;
        private readonly Angle Gamma;
        private readonly Angle Delta;

        /// <summary>
        /// Rebuilt in the constructor from the separate focal length, angles and grating, and
        /// shared by every helper call.
        /// </summary>
        private readonly CzernyTurnerSpectrographOpticalProperties CzernyTurnerProperties;

        /// <summary>
        /// Starts at 0 and changes only through an accepted SetSpectrographPosition.
        /// </summary>
        private Wavelength CurrentCenterWavelength;
        /// <summary>
        /// Only focal length, gamma and delta are taken from opticalProperties; the grating
        /// argument is combined with them into a new property object.
        /// </summary>
        public static ISpectrographPositioning CzernyTurnerSpectrograph(GratingGroovesPerMM grating, CzernyTurnerSpectrographOpticalProperties opticalProperties, IOpticalRangeToPixelConversion pixelConverter)
        {
            return new CzernyTurnerSpectrographModel(grating, pixelConverter, opticalProperties.FocalLength, opticalProperties.Gamma, opticalProperties.Delta);
        }

        private CzernyTurnerSpectrographModel(GratingGroovesPerMM grating, IOpticalRangeToPixelConversion pixelConverter, double FocalLength_mm, Angle gamma, Angle delta)
        {
            // Only the grating is checked here.
            if (grating == null)
            {
                throw new ArgumentNullException("grating");
            }
            Grating = grating;
            PixelToDistanceConverter = pixelConverter;
            FocalLength = 1.0 * FocalLength_mm;
            Gamma = gamma;
            Delta = delta;
            CzernyTurnerProperties = new CzernyTurnerSpectrographOpticalProperties(FocalLength, Gamma, Delta, Grating);
            CurrentCenterWavelength = new Wavelength(0);
        }

        /// <summary>
        /// The returned position holds the wavelength actually in effect, which is the previous one
        /// when the request is rejected.
        /// </summary>
        SpectrographPosition ISpectrographPositioning.SetSpectrographPosition(Wavelength aCenterWavelength)
        {
            CurrentCenterWavelength = TrySetNewCenterWavelength(aCenterWavelength, CzernyTurnerProperties);
            return new SpectrographPosition(CurrentCenterWavelength);
        }

        Wavelength ISpectrographPositioning.GetCenterWavelength_ForWavelengthAtPixel(Wavelength aWavelength, double aPixel, IOpticalRangeToPixelConversion unused)
        {
            // Pixel to µm to mm. The converter throws for a pixel outside [0, pixel count].
            double detectorPosition_mm = PixelToDistanceConverter.PixelToOpticalPosition_um(aPixel) / 1000d;
            return CzernyTurnerCalculationHelper.GetCenterWavelengthForWavelengthAtDetectorPosition(aWavelength, detectorPosition_mm, CzernyTurnerProperties, 1);
        }

        double ISpectrographPositioning.GetPixelOfWavelengthAtCurrentPosition(Wavelength aWavelength, IOpticalRangeToPixelConversion unused)
        {
            // CurrentCenterWavelength is used as the center.
            return ((ISpectrographPositioning)this).GetPixelOfWavelengthForPosition(aWavelength, new SpectrographPosition(CurrentCenterWavelength), PixelToDistanceConverter);
        }

        double ISpectrographPositioning.GetPixelOfWavelengthForPosition(Wavelength aWavelength, SpectrographPosition aPosition, IOpticalRangeToPixelConversion unused)
        {
            // Example: a detector position of 0.5 mm becomes 500 µm before it is converted to a
            // pixel.
            double detectorPosition_mm = CzernyTurnerCalculationHelper.GetDetectorPosition_mm_ForWavelengthAndCenterWavelength(aWavelength, aPosition.CenterWavelength, CzernyTurnerProperties, 1);
            return PixelToDistanceConverter.OpticalPosition_umToPixel(detectorPosition_mm * 1000);
        }

        Wavelength ISpectrographPositioning.GetWavelengthOfPixelForPosition(double aPixel, SpectrographPosition aPosition, IOpticalRangeToPixelConversion unused)
        {
            double detectorPosition_mm = PixelToDistanceConverter.PixelToOpticalPosition_um(aPixel) / 1000.0;
            return CzernyTurnerCalculationHelper.GetWavelengthAtDetectorPositionForCenterWavelength(detectorPosition_mm, aPosition.CenterWavelength, CzernyTurnerProperties, 1);
        }

        IEnumerable<Wavelength> ISpectrographPositioning.GetPixelWavelengthsAtCurrentPosition(IOpticalRangeToPixelConversion unused)
        {
            // The list is built eagerly, so a later SetSpectrographPosition does not change a list
            // already returned. Positions are narrowed to float before the helper call.
            return PixelToDistanceConverter.Pixels.Select((int aPixel) => PixelToDistanceConverter.PixelToOpticalPosition_um(aPixel)).Select((double aPos_um) => CzernyTurnerCalculationHelper.GetWavelengthAtDetectorPositionForCenterWavelength((float)(aPos_um / 1000d), CurrentCenterWavelength, CzernyTurnerProperties, 1)).ToList();
        }

        IEnumerable<Wavelength> ISpectrographPositioning.GetPixelWavelengthsForPosition(SpectrographPosition aPosition, IOpticalRangeToPixelConversion unused)
        {
            // Same as the current-position variant, but uses the center wavelength of the given
            // position instead of the stored one.
            return PixelToDistanceConverter.Pixels.Select((int aPixel) => PixelToDistanceConverter.PixelToOpticalPosition_um(aPixel)).Select((double aPos_um) => CzernyTurnerCalculationHelper.GetWavelengthAtDetectorPositionForCenterWavelength((float)(aPos_um / 1000d), aPosition.CenterWavelength, CzernyTurnerProperties, 1)).ToList();
        }

        private Wavelength TrySetNewCenterWavelength(Wavelength aCenterWavelength, CzernyTurnerSpectrographOpticalProperties ctprops)
        {
            double maximumAllowedGratingRotation = CzernyTurnerCalculationHelper.MaximumAllowedGratingRotationAngle(ctprops);
            double minimumAllowedGratingRotation = CzernyTurnerCalculationHelper.MinimumAllowedGratingRotationAngle(ctprops);
            double newGratingRotation_deg = CzernyTurnerCalculationHelper.GetGratingRotationAngleForCenterWavelength(aCenterWavelength, ctprops, 1);
            // Both rotation limits are inclusive.
            if (newGratingRotation_deg >= minimumAllowedGratingRotation && newGratingRotation_deg <= maximumAllowedGratingRotation)
            {
                return aCenterWavelength;
            }
            // An out-of-range request leaves the current center unchanged rather than throwing.
            return CurrentCenterWavelength;
        }
    }
}
