namespace ElvoTra.ImportExportExchange
{
	/// <summary>
	/// Micrographs are accessed by index, from 0 up to NumberOfMicrographs.
	/// </summary>
	public interface IMicrographListReader
	{
		/// <summary>
		/// Returns the IMicrographReader of the micrograph that correcponds to aIndex.
		/// </summary>
		IMicrographReader GetMicrograph(int aIndex);

		/// <summary>
		/// How many micrographs does this file contain?
		/// </summary>
		int NumberOfMicrographs { get; }
	}
}
