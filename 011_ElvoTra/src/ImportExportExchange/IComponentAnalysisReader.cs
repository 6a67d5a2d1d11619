namespace ElvoTra.ImportExportExchange
{
	/// <summary>
	/// Gives access to component analysis metadata, component spectra and per-plane cube lines.
	/// </summary>
	public interface IComponentAnalysisReader
	{
		/// <summary>
		/// The component analysis meta data without the actual data (spectra and component cubes)
		/// </summary>
		ComponentAnalysis ComponentAnalysis { get; }

		/// <summary>
		/// Normalization of the component spectra must be already applied by the file reader implementation.
		/// </summary>
		float[] ReadComponentSpectrum(int componentIndex);

		/// <summary>
		/// Reads the component cube that corresponds to aComponentIndex and aZPlane. The left upper border pixel is (0,0,aZPlane).
		/// An empty float[] must be returned if aStartLine is larger than the cube's size in Y.
		/// Normalizatin is not the responsibility of the readers.
		/// </summary>
		/// <param name="componentIndex">The component index.</param>
		/// <param name="startLine">First line to read.</param>
		/// <param name="nrOfLines">Nr of lines to read.</param>
		/// <param name="z">Z component.</param>
		float[] ReadComponentCubeLines(int componentIndex, int startLine, int nrOfLines, int z);
	}
}
