using System.Collections.Generic;

namespace ElvoTra.ImportExportExchange
{
	/// <summary>
	/// Allows to write single spectra to a file or some other target.
	/// Clients of this interface should call Dispose once when they are finished with the writer.
	/// </summary>
	public interface ISingleSpectraWriter
	{
		/// <summary>
		/// Writes the single spectra to the target. To be able to define the correct order, the indices maybe of use.
		/// </summary>
		void AddSpectra(IEnumerable<Spectrum> spectra);
	}
}
