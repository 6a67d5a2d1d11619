/*
 * Holds one set of autofocus parameters: Z range, mode, step multiplier, integration time,
 * spectral mask and flags.
 */
using System.Xml.Serialization;

namespace ElvoTra.COM.Sequencer.Autofocus
{
	/// <summary>
	/// As a positional record, its values are init-only and equality compares all nine fields.
	/// </summary>
	public record AutoFocusSettings(
		float ZRangeStart,
		float ZRangeStop,
		AutoFocusMode AutoFocusMode,
		float StepSizeMultiplier,
		float MinIntegrationTime,
		string SpectralMask,
		bool UseSettings,
		bool IgnoreWarning,
		double Center
	);
}
