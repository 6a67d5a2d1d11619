/*
 * Outcome of an HDF5 operation; Unknown is the zero default value.
 */
namespace NORVOLOR.Interop.HDF.HDF5
{
	public enum HDF5State
	{
		Unknown,
		Completed,
		Error
	}
}
