/*
 * Three specimen symmetry classes, each with a display label in its Description attribute.
 */
using System.ComponentModel;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
	public enum SpecimenSymmetryType
	{
		[Description("Triclinic")]
		Triclinic,
		[Description("Monoclinic")]
		Monoclinic,
		[Description("Orthorhombic")]
		Orthorhombic,
	}
}
