/*
 * Space axis transform: plain microns, or Fourier inverted microns.
 */
namespace ElvoTra.Base.Persistence.WipFileReader
{
	public enum TDSpaceTransformationKind
	{
		Microns,
		FourierInvertedMicrons
	}
}
