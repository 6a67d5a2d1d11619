/*
 * Names six EDS data quantities; none of them carries a Description label.
 */
namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
	public enum EdsDataType
	{
		PeakArea,
		WindowIntegral,
		Composition,
		CompositionSigma,
		KRatio,
		ApparentConcentration,
	}
}
