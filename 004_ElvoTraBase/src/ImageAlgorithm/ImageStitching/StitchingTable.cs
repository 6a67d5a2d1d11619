/*
 * Enumerates the two stage kinds, ScanTable and SamplePositioner, that stitching distinguishes.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.Base.ImageAlgorithm.ImageStitching
{
	public enum StitchingTable
	{
		ScanTable,
		SamplePositioner,
	}
}
