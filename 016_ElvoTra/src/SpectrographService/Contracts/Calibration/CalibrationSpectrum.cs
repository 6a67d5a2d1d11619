/*
 * Holds spectra taken for calibration, each with its integration time and an optional failure
 * exception, and exposes the peaks each one contributes to a calibration fit. UHTS and Acton
 * spectra wrap a single EmissionLineForCalibration, which must carry an evaluated peak before
 * GetPeakInfoForCalibration is called, otherwise it throws. A fixed-grating spectrum instead
 * stores its detected peaks directly. All of these objects are read-only; a UHTS spectrum gets its
 * evaluation result by creating a new object through WithEvaluationResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrographService.Contracts.Calibration
{
	/// <summary>
	/// Subclasses decide how the measured spectrum maps to calibration peak data; the base only
	/// stores the shared values.
	/// </summary>
	public abstract class CalibrationSpectrumBase
	{
		public readonly CCDSpectrumWithWavelengths CCDSpectrum;
		public readonly TimeSpan IntegrationTime;
		/// <summary>
		/// Set when acquiring or evaluating the spectrum failed; null otherwise.
		/// </summary>
		public readonly Exception ExceptionOnFailureOrNull;

		public abstract IEnumerable<PeakInfoFromCalibSpectrumBase> GetPeakInfoForCalibration();

		public CalibrationSpectrumBase(CCDSpectrumWithWavelengths aSpectrum, TimeSpan aIntegrationTime, Exception exceptionOnFailureOrNull = null)
		{
			CCDSpectrum = aSpectrum;
			IntegrationTime = aIntegrationTime;
			ExceptionOnFailureOrNull = exceptionOnFailureOrNull;
		}
	}

	public class CalibrationSpectrumUHTS : CalibrationSpectrumBase
	{
		public readonly UHTSSpectrographPosition SpectrographPosition;
		public readonly EmissionLineForCalibration EmissionLineInfo;

		/// <param name="aSpectrum">Spectrum</param>
		/// <param name="aIntegrationTime">Integration time</param>
		/// <param name="aPosition">Spectrograph Position</param>
		/// <param name="emissionLineInfo">expected peak position and measured Peak Info</param>
		public CalibrationSpectrumUHTS(CCDSpectrumWithWavelengths aSpectrum, TimeSpan aIntegrationTime, UHTSSpectrographPosition aPosition, EmissionLineForCalibration emissionLineInfo, DetectedPeakInfo evaluationInfoOrNull = null, Exception aExceptionOnFailureOrNull = null) : base(aSpectrum, aIntegrationTime, aExceptionOnFailureOrNull)
		{
			// This check is what makes the cast in GetPeakInfoForCalibration succeed.
			if (!(emissionLineInfo.LineInfo is EmissionLineInfoUHTS))
			{
				throw new ArgumentException("Emission Line info type is $" + emissionLineInfo.LineInfo?.GetType().Name + ", should be EmissionLineInfoUHTS");
			}
			SpectrographPosition = aPosition;
			EmissionLineInfo = emissionLineInfo;

			// WithEvaluationResult returns a new EmissionLineForCalibration, so the caller's
			// object is left without the result.
			if (evaluationInfoOrNull != null)
			{
				EmissionLineInfo = emissionLineInfo.WithEvaluationResult(evaluationInfoOrNull);
			}
		}

		/// <summary>
		/// Copies the spectrum, time, exception and position and only replaces the line's
		/// evaluation result.
		/// </summary>
		private CalibrationSpectrumUHTS(CalibrationSpectrumUHTS previous, DetectedPeakInfo evaluationInfo) : base(previous.CCDSpectrum, previous.IntegrationTime, previous.ExceptionOnFailureOrNull)
		{
			SpectrographPosition = previous.SpectrographPosition;
			EmissionLineInfo = previous.EmissionLineInfo.WithEvaluationResult(evaluationInfo);
		}

		/// <summary>
		/// Creates a new object with the same position and emission line info but with the given evaluation info
		/// </summary>
		public CalibrationSpectrumUHTS WithEvaluationResult(DetectedPeakInfo evaluationInfo)
		{
			return new CalibrationSpectrumUHTS(this, evaluationInfo);
		}

		public override IEnumerable<PeakInfoFromCalibSpectrumBase> GetPeakInfoForCalibration()
		{
			// Calling this before evaluation throws rather than producing a peak without a
			// measured position.
			if (EmissionLineInfo.EvaluatedPeakOrNull == null)
			{
				throw new ArgumentException("Spectrum is not yet evaluated. EmissionLineInfo.EvaluatedPeakOrNull is empty");
			}
			var LineInfo = (EmissionLineInfoUHTS)EmissionLineInfo.LineInfo;
			// A UHTS spectrum covers one emission line, so it yields exactly one peak info.
			return new[] { new PeakInfoFromCalibSpectrumUHTS(LineInfo, SpectrographPosition, EmissionLineInfo.EvaluatedPeakOrNull, EmissionLineInfo.ExpectedPixelPosition) };
		}
	}

	public class CalibrationSpectrumActon : CalibrationSpectrumBase
	{
		public readonly SpectrographPosition SpectrographPosition;
		public readonly EmissionLineForCalibration EmissionLineInfo;

		/// <param name="aSpectrum">Spectrum</param>
		/// <param name="aIntegrationTime">Integration time</param>
		/// <param name="aPosition">Spectrograph Position</param>
		public CalibrationSpectrumActon(CCDSpectrumWithWavelengths aSpectrum, TimeSpan aIntegrationTime, SpectrographPosition aPosition, EmissionLineForCalibration emissionLineInfo, DetectedPeakInfo evaluationInfoOrNull = null, Exception aExceptionOnFailureOrNull = null) : base(aSpectrum, aIntegrationTime, aExceptionOnFailureOrNull)
		{
			// This check is what makes the cast in GetPeakInfoForCalibration succeed.
			if (!(emissionLineInfo.LineInfo is EmissionLineInfoActon))
			{
				throw new ArgumentException("Emission Line info type is $" + emissionLineInfo.LineInfo?.GetType().Name + ", should be EmissionLineInfoActon");
			}
			SpectrographPosition = aPosition;
			EmissionLineInfo = emissionLineInfo;

			if (evaluationInfoOrNull != null)
			{
				EmissionLineInfo = emissionLineInfo.WithEvaluationResult(evaluationInfoOrNull);
			}
		}

		public override IEnumerable<PeakInfoFromCalibSpectrumBase> GetPeakInfoForCalibration()
		{
			if (EmissionLineInfo.EvaluatedPeakOrNull == null)
			{
				throw new ArgumentException("Spectrum is not yet evaluated. EmissionLineInfo.EvaluatedPeakOrNull is empty");
			}
			// The constructor check guarantees this cast; a single peak info is returned as for
			// UHTS.
			var LineInfo = (EmissionLineInfoActon)EmissionLineInfo.LineInfo;
			return new[] { new PeakInfoFromCalibSpectrumActon(LineInfo, SpectrographPosition, EmissionLineInfo.EvaluatedPeakOrNull, EmissionLineInfo.ExpectedPixelPosition) };
		}
	}

	public class CalibrationSpectrumFixedGrating : CalibrationSpectrumBase
	{
		private readonly IReadOnlyList<PeakInfoFromCalibSpectrumFixed> CalibrationPeakInfos;

		public CalibrationSpectrumFixedGrating(CCDSpectrumWithWavelengths aSpectrum, TimeSpan aIntegrationTime, IEnumerable<PeakInfoFromCalibSpectrumFixed> detectedPeaks, Exception aExceptionOnFailureOrNull = null) : base(aSpectrum, aIntegrationTime, aExceptionOnFailureOrNull)
		{
			// Copied into a list so that later changes to the caller's sequence don't affect this
			// object.
			CalibrationPeakInfos = detectedPeaks.ToList().AsReadOnly();
		}

		public override IEnumerable<PeakInfoFromCalibSpectrumBase> GetPeakInfoForCalibration()
		{
			// Returned without an evaluation check, and it may be empty if no peaks were passed
			// in.
			return CalibrationPeakInfos;
		}
	}

	public class CCDSpectrumWithWavelengths
	{
		public readonly IReadOnlyCollection<double> Wavelengths;
		public readonly IReadOnlyCollection<float> CCDCounts;

		public CCDSpectrumWithWavelengths(IEnumerable<double> wavelengths, IEnumerable<float> ccdCounts)
		{
			// Both inputs are copied into read-only lists.
			Wavelengths = wavelengths.ToList().AsReadOnly();
			CCDCounts = ccdCounts.ToList().AsReadOnly();
		}
	}
}
