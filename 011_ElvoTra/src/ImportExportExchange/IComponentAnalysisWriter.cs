using System.Linq;

namespace ElvoTra.ImportExportExchange
{
	/// <summary>
	/// Writes a flattened array representing the component spectra.
	/// </summary>
	public interface IComponentAnalysisWriter
	{
		/// <summary>
		/// Writes the component spectrum from an array into aComponentIndex.
		/// </summary>
		void WriteComponentSpectrum(int componentIndex, float[] spectrumData);

		/// <summary>
		/// Writes the component cube that corresponds to aComponentIndex and aZPlane.
		/// The left upper border pixel is (0,0,aZPlane).
		/// This method is typically called several times to fill the complete cube.
		/// </summary>
		/// <param name="componentIndex">The target component index.</param>
		/// <param name="startLine">First line to write.</param>
		/// <param name="nrOfLines">Nr of lines to write.</param>
		/// <param name="z">Z component.</param>
		/// <param name="lineData">The line data of the component cube.
		/// Not normalized.</param>
		void WriteComponentCubeLines(int componentIndex, int startLine, int nrOfLines, int z, float[] lineData);
	}
}
