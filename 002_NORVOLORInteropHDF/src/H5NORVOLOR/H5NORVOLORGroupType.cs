namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
	/// <summary>
	/// Defines what group(s) to read
	/// </summary>
	public enum H5NORVOLORGroupType
	{
		/// <summary>
		/// Selects which top-level group a read covers.
		/// </summary>
		EBSD,
		DataProcessing
	}
}
