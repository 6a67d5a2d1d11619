/*
 * Names the settings an analysis can carry, each with a spaced display label in its Description
 * attribute.
 */
using System.ComponentModel;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
	/// <summary>
	/// Values follow declaration order, from MinimumAngle = 0 to ReferenceCoordinateSystem = 9, so
	/// reordering members changes the number behind each name.
	/// </summary>
	public enum AnalysisSettingType
	{
		[Description("Minimum Angle")]
		MinimumAngle,
		[Description("Maximum Angle")]
		MaximumAngle,
		[Description("Close Boundaries")]
		CloseBoundaries,
		[Description("Close Boundaries Angle")]
		CloseBoundariesAngle,
		[Description("Kernel Shape")]
		KernelShape,
		[Description("Kernel Size")]
		KernelSize,
		[Description("Only Periphery")]
		OnlyPeriphery,
		[Description("Sample Direction")]
		SampleDirection,
		[Description("Phase")]
		Phase,
		[Description("Reference Coordinate System")]
		ReferenceCoordinateSystem,
	}
}
