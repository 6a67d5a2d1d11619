namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
	/// <summary>
	/// Explicit values keep the numeric codes stable if members are reordered or added.
	/// </summary>
	public enum ElectronImageType
	{
		// Secondary Electron
		SE = 0,
		// Back Scattered Electron
		BSE = 1,
		// Forward Scattered Electron
		FSE = 2,
	}
}
