namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
	/// <summary>
	/// Represents the Status of a single <see cref="CalibrationDataVM"/>
	/// </summary>
	public enum CalibrationDataStatus
	{
		/// <summary>
		/// Calibrating multiple current calibrations or re-calibrations of spectrographs which are most of the time remote, a procedure can take a while up to 1 minute or more.
		/// Assigning a CalibrationDataStatus helps to distinguish single, queued calibration procedures.
		/// </summary>
		InQueue,
		/// <summary>
		/// The calibration is currently ongoing.
		/// </summary>
		Calibrating,
		/// <summary>
		/// An error occured which could be triggered by many causes and needs to be investigated while running the calibration manually.
		/// </summary>
		Error,
		/// <summary>
		/// The calibration is finished.
		/// </summary>
		Successful,
	}
}
