namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
	/// <summary>
	/// Turns a peak evaluation result into the service's detected peak info.
	/// </summary>
	public delegate ElvoTra.SpectrographService.Contracts.Calibration.DetectedPeakInfo EvaluationResultToDetectedPeakInfoConverter(ElvoTra.SpectrumEvaluation.SpectrumPeakEvaluationResult aResult);
}
