using System.Collections.Generic;

namespace ElvoTra.ImportExportExchange
{
	/// <summary>
	/// Allows to read single spectra from a file or another data source.
	/// </summary>
	public interface ISingleSpectraReader
	{
		/// <summary>
		/// Returns the total number of spectra that can be read with ReadSpectra().
		/// </summary>
		int NumberOfSpectra { get; }

		/// <summary>
		/// Returns the spectra defined by the passed indices. Order can be completely arbitrary and differ from the file order.
		/// </summary>
		/// <param name="indices">Each value bigger than NumberOfSpectra lets the method throw.
		/// Only spectra that exist in the file, will be returned. Inquiring spectra correctly inside of [0..NumberOfSpectra] is the
		/// responsibility of the caller.</param>
		IEnumerable<Spectrum> ReadSpectra(IEnumerable<int> indices);
	}
}
