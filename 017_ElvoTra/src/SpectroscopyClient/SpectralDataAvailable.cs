/*
 * Callback that receives a batch of CCD spectral data items with the data's X and Y sizes.
 */
using System.Collections.Generic;
using ElvoTra.CCDService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
	public delegate void SpectralDataAvailable(IEnumerable<SpectralCCDData<ushort>> spectralData, int dataSizeX, int dataSizeY);
}
