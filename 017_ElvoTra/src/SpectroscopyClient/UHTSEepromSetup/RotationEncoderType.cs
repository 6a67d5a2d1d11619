using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
	public enum RotationEncoderType
	{
		/// <summary>
		/// The description is the display text naming the encoder maker and its resolution.
		/// </summary>
		[ElvoTraDescription("Renishaw, 5nm")]
		Renishaw_5nmResolution,
		/// <summary>
		/// The resolution of the rotation encoder is dictated by the spacing of the encoder's guide track.
		/// For 50nm it fits the resolution of the grating rotation.
		/// Unclear if there are other track spacings with other resolutions of consider wavelength.
		/// </summary>
		[ElvoTraDescription("RSF, 50nm")]
		RSF_50nmResolution,
	}
}
