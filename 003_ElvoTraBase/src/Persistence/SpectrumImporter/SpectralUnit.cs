/*
 * Spectral axis units: wavenumber, microns or nanometres.
 */
namespace ElvoTra.Base.Persistence.SpectrumImporter
{
	public enum SpectralUnit
	{
		Wavenumber,
		Microns,
		NM
	}
}
