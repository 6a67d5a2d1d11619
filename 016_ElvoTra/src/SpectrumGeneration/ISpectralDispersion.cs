using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrumGeneration
{
    /// <summary>
    /// This interface originates from the needs of the Emission Lines Calibration.
    /// Calibrations or spectrum generation often need an assoziation between wavelengths and pixels.
    /// There are several ways to achieve this, e.g. the formalisms of th CTSpectrometer or a direct mapping for fixed gratings.  
    /// the FixedGrating_Dispersion is an example for direct mapping for one neutral spectrograph position.
    /// </summary>
    public interface ISpectralDispersion
    {
        double GetPixelOfWavelength_ForSpectrumGeneration(Wavelength aWavelength, SpectrographPosition currentPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter);
        IEnumerable<Wavelength> GetWavelenghtsOfAllPixels_ForSpectrumGeneration(SpectrographPosition currentPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter);
    }

    /// <summary>
    /// Direct pixel-to-wavelength mapping via a polynomial over pixels 0..NrOfCameraPixels-1; the
    /// spectrograph position is ignored, so it fits a grating that does not move.
    /// </summary>
    public class FixedGrating_Dispersion : ISpectralDispersion
    {
        private readonly PolynomialFunctionObject Calibration;
        private readonly int NrOfCameraPixels;

        public FixedGrating_Dispersion(PolynomialParameter FixedGratingCalibration, int nrOfCameraPixels)
        {
            NrOfCameraPixels = nrOfCameraPixels;
            // The polynomial domain is limited to the pixel indices, which the inverse lookup
            // relies on.
            Calibration = new PolynomialFunctionObject(FixedGratingCalibration, new DoubleRange(0, NrOfCameraPixels - 1));
        }
        double ISpectralDispersion.GetPixelOfWavelength_ForSpectrumGeneration(Wavelength aWavelength, SpectrographPosition currentPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            // Position and converter are not used; the pixel comes from inverting the calibration
            // polynomial.
            return Calibration.CalculateInverseFunctionValue(aWavelength.Value);
        }

        IEnumerable<Wavelength> ISpectralDispersion.GetWavelenghtsOfAllPixels_ForSpectrumGeneration(SpectrographPosition currentPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            // A null converter skips the check; a non-null one must report exactly
            // NrOfCameraPixels pixels.
            if (PixelToDistanceConverter != null && PixelToDistanceConverter.Pixels.Count() != NrOfCameraPixels)
            {
                throw new ArgumentException("Falsche Anzahl Pixel");
            }

            // Yields one wavelength per pixel index, in pixel order, starting at 0.
            return Enumerable.Range(0, NrOfCameraPixels).Select((int px) => Calibration.CalculateFunctionValue(px)).Select((double wl) => new Wavelength(wl));
        }
    }
}
