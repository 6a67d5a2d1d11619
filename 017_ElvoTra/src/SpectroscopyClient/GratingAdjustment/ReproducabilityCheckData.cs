/*
 * Positional record holding the current and previous UHTSSpectrographPosition, the
 * CenterWavelengthForEmissionLineAtPixel info, and a read-only list of ushort-valued CCD spectra.
 */
using System.Collections.Generic;
using ElvoTra.CCDService.Contracts;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    public record ReproducabilityCheckData(UHTSSpectrographPosition CurrentPosition, UHTSSpectrographPosition PreviousPosition, CenterWavelengthForEmissionLineAtPixel EmissionLineInfo, IReadOnlyList<SpectralCCDData<ushort>> Spectra);
}
