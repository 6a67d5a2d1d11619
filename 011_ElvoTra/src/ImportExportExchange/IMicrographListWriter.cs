namespace ElvoTra.ImportExportExchange
{
	/// <summary>
	/// Each added micrograph gets its own writer for its image lines.
	/// </summary>
	public interface IMicrographListWriter
	{
		/// <summary>
		/// Adds the Micrograph aMicrograph to the output file. Returns an IMicrographWriter that can be used to write the RGB data of this micrograph
		/// </summary>
		IMicrographWriter AddMicrograph(Micrograph aMicrograph);
	}
}
