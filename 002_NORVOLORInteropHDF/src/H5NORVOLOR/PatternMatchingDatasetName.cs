/*
 * Names five pattern-matching datasets; each Description holds the spaced name text without the
 * leading slash that the Constants path names carry.
 */
using System.ComponentModel;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
	public enum PatternMatchingDatasetName
	{
		[Description("Cross Correlation Coefficient")]
		CrossCorrelationCoefficient,
		[Description("Inversion")]
		Inversion,
		[Description("Delta R Phase")]
		DeltaRPhase,
		[Description("Delta R Pseudosymmetry")]
		DeltaRPseudosymmetry,
		[Description("Strain")]
		Strain,
	}
}
