/*
 * Callback that handles one CCD spectral data item with its X and Y sizes.
 */
using ElvoTra.CCDService.Contracts;

namespace ElvoTra.SpectroscopyClient.Spectral_Data_Acquisition
{
	public delegate void ProcessSingleSpectralDataElement(SpectralCCDData<ushort> data, int sizeX, int sizeY);
}
