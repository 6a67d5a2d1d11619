/*
 * Three index kinds; ThreeD is labelled "3D" because an identifier cannot start with a digit.
 */
using System.ComponentModel;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
	public enum IndexType
	{
		[Description("Single")]
		Single,
		[Description("Feature")]
		Feature,
		[Description("3D")]
		ThreeD
	}
}
