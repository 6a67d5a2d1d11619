/*
 * Bundles a grating, spectrograph info and found calibration peaks, and checks at construction
 * that each peak record matches the concrete info type. The As…CalibrationData methods then return
 * a strongly typed copy for the matching spectrograph kind, so calibration code can use specific
 * peak types without casting each element. ImplausibleCalibrationDataException reports a
 * wavelength whose peak deviations differ too much and keeps the peaks involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectrographMath
{
	/// <summary>
	/// Data used to get a new spectrograph calibration for a Czerny-Turner Spectrograph
	/// It contains the grating information and a list of found EmissionLinePeaks for a specified grating
	/// </summary>
	public sealed class DataForCalibration
	{
		public readonly Grating Grating;
		public readonly SpectrographInfoBase CalibrationParameters;
		public readonly IReadOnlyList<PeakInfoFromCalibSpectrumBase> PeakInfos;
		public DataForCalibration(Grating grating,
					  SpectrographInfoBase calibrationParameters,
					  IEnumerable<PeakInfoFromCalibSpectrumBase> peakInfos)
		{
			Grating = grating;
			CalibrationParameters = calibrationParameters;
			// The peaks are copied into a list first, so the type checks and later casts see the
			// same items; a null sequence fails here.
			PeakInfos = peakInfos.ToList().AsReadOnly();

			// Info types other than the three listed pass without any peak check.
			switch (calibrationParameters)
			{
				case UHTSInfo _:
					ThrowWhenPeakInfosAreNotUHTSPeakInfos();
					break;
				case FixedInfo _:
					ThrowWhenPeakInfosAreNotFixedGratingPeakInfos();
					break;
				case ActonInfo _:
					ThrowWhenPeakInfosAreNotActonPeakInfos();
					break;
			}
		}
		/// <summary>
		/// All over an empty list is true, so an empty peak list passes each of these checks.
		/// </summary>
		private void ThrowWhenPeakInfosAreNotUHTSPeakInfos()
		{
			if (!this.PeakInfos.All(peakInfo => peakInfo is PeakInfoFromCalibSpectrumUHTS))
			{
				throw new ArgumentException($"All Peak Infos must be of type {nameof(PeakInfoFromCalibSpectrumUHTS)}");
			}
		}
		private void ThrowWhenPeakInfosAreNotFixedGratingPeakInfos()
		{
			if (!this.PeakInfos.All(peakInfo => peakInfo is PeakInfoFromCalibSpectrumFixed))
			{
				throw new ArgumentException($"All Peak Infos must be of type {nameof(PeakInfoFromCalibSpectrumFixed)}");
			}
		}
		private void ThrowWhenPeakInfosAreNotActonPeakInfos()
		{
			if (!this.PeakInfos.All(peakInfo => peakInfo is PeakInfoFromCalibSpectrumActon))
			{
				throw new ArgumentException($"All Peak Infos must be of type {nameof(PeakInfoFromCalibSpectrumActon)}");
			}
		}
		/// <summary>
		/// Both casts assume the matching info type. On another type the info cast throws
		/// InvalidCastException, and Cast over wrong peaks throws when the typed constructor copies
		/// them into a list.
		/// </summary>
		public TypedDataForCalibration<UHTSInfo, PeakInfoFromCalibSpectrumUHTS> AsUHTSCalibrationData()
			=> new TypedDataForCalibration<UHTSInfo, PeakInfoFromCalibSpectrumUHTS>(
				Grating,
				(UHTSInfo)CalibrationParameters,
				PeakInfos.Cast<PeakInfoFromCalibSpectrumUHTS>());
		public TypedDataForCalibration<FixedInfo, PeakInfoFromCalibSpectrumFixed> AsFixedGratingCalibrationData()
			=> new TypedDataForCalibration<FixedInfo, PeakInfoFromCalibSpectrumFixed>(
				Grating,
				(FixedInfo)CalibrationParameters,
				PeakInfos.Cast<PeakInfoFromCalibSpectrumFixed>());
		public TypedDataForCalibration<ActonInfo, PeakInfoFromCalibSpectrumActon> AsActonCalibrationData()
			=> new TypedDataForCalibration<ActonInfo, PeakInfoFromCalibSpectrumActon>(
				Grating,
				(ActonInfo)CalibrationParameters,
				PeakInfos.Cast<PeakInfoFromCalibSpectrumActon>());
	}
	/// <summary>
	/// Generic form of the same bundle; the constraints only tie the types to their base classes.
	/// The peaks are copied, so later changes to the source sequence do not reach this object.
	/// </summary>
	public class TypedDataForCalibration<ParametersType, PeakInfoType>
		where ParametersType : SpectrographInfoBase
		where PeakInfoType : PeakInfoFromCalibSpectrumBase
	{
		public readonly Grating Grating;
		public readonly ParametersType CalibrationParameters;
		public readonly IReadOnlyList<PeakInfoType> PeakInfos;
		public TypedDataForCalibration(Grating grating,
									 ParametersType calibrationParameters,
									 IEnumerable<PeakInfoType> peakInfos)
		{
			Grating = grating;
			CalibrationParameters = calibrationParameters;
			PeakInfos = peakInfos.ToList().AsReadOnly();
		}
	}
	public class ImplausibleCalibrationDataException : Exception
	{
		public readonly double CalibrationWavelength;
		public readonly IEnumerable<PeakInfoFromCalibSpectrumBase> FoundPeakInfos;
		/// <summary>
		/// The message holds only the wavelength, formatted with "f3" (three decimals); the peaks
		/// are available through FoundPeakInfos.
		/// </summary>
		private static string makeExceptionString(double peakWL, IEnumerable<PeakInfoFromCalibSpectrumBase> peakInfos)
						=> "Peak Deviations differ too much at Wavelength " + peakWL.ToStringInvariant("f3");
		public ImplausibleCalibrationDataException(double calibrationPeakWavelength, IEnumerable<PeakInfoFromCalibSpectrumBase> foundPeakInfos)
			: base(makeExceptionString(calibrationPeakWavelength, foundPeakInfos))
		{
			CalibrationWavelength = calibrationPeakWavelength;
			FoundPeakInfos = foundPeakInfos;
		}
	}
}
