using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.UHTSEepromSetup
{
	/// <summary>
	/// Each description is the display text for the number of gratings on the turret.
	/// </summary>
	public enum GratingTurretType
	{
		/// <summary>
		/// On most spectrographs we have a grating turret with either 2 or 3 gratings mounted, which used to be the only turret.
		/// </summary>
		[ElvoTraDescription("2 Gratings")]
		TwoGratingTurret,
		/// <summary>
		/// On most spectrographs we have a grating turret with either 2 or 3 gratings mounted, which used to be the only turret.
		/// </summary>
		[ElvoTraDescription("3 Gratings")]
		ThreeGratingTurret,
	}
}
