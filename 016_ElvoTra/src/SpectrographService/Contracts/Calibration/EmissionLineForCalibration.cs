using ElvoTra.Base;

namespace ElvoTra.SpectrographService.Contracts.Calibration
{
	/// <summary>
	/// Information about the emission line and the determined peak position
	/// </summary>
	public class EmissionLineForCalibration
	{
		/// <summary>
		/// The spectrograph and CCD properties of the emission line
		/// </summary>
		public readonly EmissionLineInfoBase LineInfo;

		/// <summary>
		/// Expected peak position of the emission line on the CCD chip
		/// </summary>
		public readonly double ExpectedPixelPosition;

		/// <summary>
		/// Search region for the peak (to avoid confusion with similar peaks)
		/// </summary>
		public readonly DoubleRange PeakSearchRange;

		/// <summary>
		/// Information from peak evaluation. Equals null before the peak has been evaluated.
		/// </summary>
		public readonly DetectedPeakInfo EvaluatedPeakOrNull;

		/// <summary>
		/// Typed factories that limit construction to UHTS or Acton line infos. Peaks from these
		/// are always unevaluated.
		/// </summary>
		public static EmissionLineForCalibration EmissionLineForUHTSCalibration(EmissionLineInfoUHTS lineInfoUHTS, double expectedPeakPosition_Pixel, DoubleRange peakSearchRange)
		{
			return new EmissionLineForCalibration(lineInfoUHTS, expectedPeakPosition_Pixel, peakSearchRange);
		}
		public static EmissionLineForCalibration EmissionLineForActonCalibration(EmissionLineInfoActon lineInfoActon, double expectedPeakPosition_Pixel, DoubleRange peakSearchRange)
		{
			return new EmissionLineForCalibration(lineInfoActon, expectedPeakPosition_Pixel, peakSearchRange);
		}

		/// <summary>
		/// Private so that an evaluation result can only be attached through WithEvaluationResult.
		/// </summary>
		private EmissionLineForCalibration(EmissionLineInfoBase lineInfo, double expectedPeakPosition_Pixel, DoubleRange peakSearchRange, DetectedPeakInfo evaluationResult = null)
		{
			LineInfo = lineInfo;
			ExpectedPixelPosition = expectedPeakPosition_Pixel;
			PeakSearchRange = peakSearchRange;
			EvaluatedPeakOrNull = evaluationResult;
		}

		/// <summary>
		/// Create a new object with the same expected peak position and emission line but with the given evaluation result
		/// </summary>
		public EmissionLineForCalibration WithEvaluationResult(DetectedPeakInfo evaluationResult)
		{
			return new EmissionLineForCalibration(LineInfo, ExpectedPixelPosition, PeakSearchRange, evaluationResult);
		}
	}
}
