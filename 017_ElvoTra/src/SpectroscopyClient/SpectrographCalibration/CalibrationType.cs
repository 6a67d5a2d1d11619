using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
	/// <summary>
	/// These persistence GUIDs identify the type and its values in stored data. Changing them would
	/// break loading of saved values.
	/// </summary>
	[ElvoTraSave("DD202319-0602-4EE0-A6F8-02CB13A4C80F")]
	public enum CalibrationType
	{		
		/// <summary>
		/// Calibrates the zero-order and dispersion of a grating model by measurements.<br />
		/// To preserve an existing calibration of a previous calibration for the same grating model, these values can be adjusted in very small steps using 'Nudge up' and 'Nudge down'.
		/// </summary>
		[ElvoTraSave("D0C52C51-891C-4A4F-A259-9F5CF65B6380")]
		Calibration,
		/// <summary>
		/// Measures a sample which is complex too much to evaluate with a single number but visual feedback is necessary.
		/// E.g. silicon water is identified by peak positions, left- right movement of a sample.
		/// </summary>
		[ElvoTraSave("C310F100-4609-47DD-97E3-4859AAE73E68")]
		Verification
	}
}
