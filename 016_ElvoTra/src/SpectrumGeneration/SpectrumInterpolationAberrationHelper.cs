/*
 * Declares a provider of spectral peak width, in pixels, for a wavelength at a given pixel.
 */
using System.Collections.Generic;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectrumGeneration
{
    public interface ISpectralPeakWidthProvider
    {
        SpectralPeakWidth GetPeakWidth_Pixels_For_WavelengthAtPixel(Wavelength aWavelength, double aPixel);
    }
}
