/*
 * Names four analysis data kinds, each carrying a display label through its Description attribute.
 */
using System.ComponentModel;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
	public enum AnalysisDataType
	{
		[Description("Misorientation Angle")]
		MisorientationAngle,
		[Description("Grain Index")]
		GrainIndex,
		[Description("Crystallite Index")]
		CrystalliteIndex,
		[Description("Color")]
		Color,
	}
}
