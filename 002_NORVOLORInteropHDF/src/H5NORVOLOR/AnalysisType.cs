/*
 * Names the three analysis kinds, each labelled for display through a Description attribute.
 */
using System.ComponentModel;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
	public enum AnalysisType
	{
		[Description("Grain Detection")]
		GrainDetection,
		[Description("Kernel Average Misorientation")]
		KernelAverageMisorientation,
		[Description("Inverse Pole Figure")]
		InversePoleFigure,
	}
}
