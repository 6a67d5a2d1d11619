/*
 * Holds an immutable snapshot of calibration progress: the index of the current spectrum, the
 * total count, and optionally that spectrum itself, which may be null.
 */
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
	/// <summary>
	/// Contains all the info required for displaying calibration progress.
	/// </summary>
	public class CalibrationProgress
	{
		public readonly int CurrentSpectrumIndex;
		public readonly int TotalNumSpectra;
		public readonly CalibrationSpectrumBase? CalibrationSpectrum;

		public CalibrationProgress(int aCurrentSpectrumIndex, int aTotalNumSpectra, CalibrationSpectrumBase? aCalibrationSpectrum)
		{
			CurrentSpectrumIndex = aCurrentSpectrumIndex;
			TotalNumSpectra = aTotalNumSpectra;
			CalibrationSpectrum = aCalibrationSpectrum;
		}
	}
}
