/*
 * Element types the HDF5 wrapper distinguishes, with NONE as the zero default.
 */
namespace NORVOLOR.Interop.HDF.HDF5
{
	internal enum H5DataType
	{
		NONE,
		FLOAT,
		LONG,
		SHORT,
		USHORT,
		INT,
		BYTE,
		BOOL,
		STRING
	}
}
