/*
 * X-axis units for spectrum display; each description is the axis label text.
 */
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient
{
	public enum SpectrumDisplayXUnit
	{
		[ElvoTraDescription("[Pixel]")] Pixel,
		[ElvoTraDescription("[nm]")] WavelengthNM,
		[ElvoTraDescription("[rel 1/cm]")] Wavenumbers
	}
}
