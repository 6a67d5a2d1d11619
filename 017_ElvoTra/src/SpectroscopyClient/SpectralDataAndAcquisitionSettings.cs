/*
 * Pairs acquired spectral data with the acquisition settings protocol from the start of
 * acquisition; the constructor copies the settings into a read-only list, so later changes to the
 * source do not show through, and null settings throw.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ElvoTra.CCDService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    [ExcludeFromCodeCoverage]
    public class SpectralDataAndAcquisitionSettings
    {
        public readonly SpectralDataAndSize SpectralData;
        public readonly System.Collections.Generic.IReadOnlyList<AcquisitionSettingProtocolElement> AcquisitionSettings;

        public SpectralDataAndAcquisitionSettings(SpectralDataAndSize spectralData, IEnumerable<AcquisitionSettingProtocolElement> acquisitionSettings)
        {
            SpectralData = spectralData;
            AcquisitionSettings = acquisitionSettings.ToList().AsReadOnly();
        }
    }
}
