using System.Collections.Generic;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrumGeneration
{
    /// <summary>
    /// Gives the width of a spectral peak, measured in pixels, for a wavelength placed at a given
    /// pixel.
    /// </summary>
    public interface ISpectralPeakWidthProvider
    {
        SpectralPeakWidth GetPeakWidth_Pixels_For_WavelengthAtPixel(Wavelength aWavelength, double aPixel);
    }

    /// <summary>
    /// Maps between wavelengths and pixels when simulated spectra are generated. The position and
    /// pixel-to-distance converter are passed in, not read from the device.
    /// </summary>
    public interface ISpectralDispersion
    {
        IEnumerable<Wavelength> GetWavelenghtsOfAllPixels_ForSpectrumGeneration(SpectrographPosition currentPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter);

        double GetPixelOfWavelength_ForSpectrumGeneration(Wavelength aWavelength, SpectrographPosition currentPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter);
    }
}
