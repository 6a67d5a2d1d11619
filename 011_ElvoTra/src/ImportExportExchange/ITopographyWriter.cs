namespace ElvoTra.ImportExportExchange
{
	/// <summary>
	/// Allows to write topography to a file or some other target.
	/// Clients of this interface should call Dispose once when they are finished with the writer.
	/// </summary>
	/// <threadsafety static="false" instance="false"/>
	public interface ITopographyWriter
	{
		/// <summary>
		/// Stores an topography, scanlins order is top to bottom and unit is µm.
		/// The left upper border pixel of the image has the coordinates(0,0).
		/// </summary>
		void WriteImageLines(int startLine, int nrOfLines, float[] imageLineData);
	}
}
