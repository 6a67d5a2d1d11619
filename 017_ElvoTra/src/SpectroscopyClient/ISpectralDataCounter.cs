/*
 * Asynchronous source of the current number of spectral data items.
 */
using System.Threading.Tasks;

namespace ElvoTra.SpectroscopyClient
{
	public interface ISpectralDataCounter
	{
		Task<uint> GetCurrentSpectralDataCount();
	}
}
