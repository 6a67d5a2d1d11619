namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
	/// <summary>
	/// Defines how the resulting file needs to be opened
	/// </summary>
	public enum FileOperationType
	{
		/// <summary>
		/// Opens an existing file without allowing changes.
		/// </summary>
		ReadOnly,
		ReadAndWrite,
		/// <summary>
		/// Creates a new file. If a file with the same name exists, it will be overwritten
		/// </summary>
		CreateNew
	}
}
