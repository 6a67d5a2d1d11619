/*
 * Defines the row types for the calibration definition, emission line, Raman peak and spectrograph
 * info CSV tables, and loads those tables from files whose paths come from ElvoTraDirectories.
 * Calibration groups are built by reading the atom emission line file, the Raman peak file and
 * three calibration definition files (UHTS, Acton, fixed grating). Each definition text is passed
 * to CalibrationGroupParser together with the same shared line and peak texts. Spectrograph info
 * rows from the UHTS, Acton and fixed grating tables are merged into one list in that order. The
 * wrappers ending in "OrNullShowWarning" turn a missing file, a missing directory or a parse error
 * into a warning dialog and a null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographMath;

namespace ElvoTra.SpectrographService.Contracts.Calibration
{
	/// <summary>
	/// Columns shared by the three calibration definition row types; each subclass is passed as the
	/// type argument to CalibrationGroupParser.Parse.
	/// </summary>
	public abstract class CalDefBaseCSV
	{
		public readonly bool UseForVerification;
		public readonly bool UseForCalibration;
		public readonly string SpectrometerTypeList = "";
		public readonly string GratingGroovesList = "";
		public readonly string CalibrationGroupName = "";
		public readonly string EmissionLineID = "";
	}

	public class CalDefUHTSCSV : CalDefBaseCSV
	{
		public readonly bool FixPixelShiftToZero;
		public readonly int FocalLengthGroupIndex;
		public readonly string TypicalPeakWidthUMList = "";
	}

	public class CalDefActonCSV : CalDefBaseCSV
	{
	}

	public class CalDefFixedCSV : CalDefBaseCSV
	{
		public readonly int PixelPosition;
		public readonly int PixelRange;
	}

	public class EmissionLineCSV
	{
		public readonly string EmissionLineID = "";
		public readonly string AtomName = "";
		public readonly string LevelOfIonization = "";
		public readonly double WavelengthNM;
		public readonly double SignalStrengthNIST;
		public readonly double SearchRangeNM;
		public readonly string Usage = "";
		public readonly int Order;
	}

	public class RamanPeaksCSV
	{
		public readonly string RamanPeakID = "";
		public readonly string Material = "";
		public readonly double RamanShift;
		public readonly double SignalStrength;
		public readonly string Usage = "";
	}


	/// <summary>
	/// Raised when a spectrograph info table cannot be loaded or has no row for the requested type.
	/// </summary>
	public class SpectrographCSVException : Exception
	{
		public SpectrographCSVException(string message) : base(message)
		{
		}
	}

	[Serializable]
	public abstract class SpectrographInfoBase
	{
		public readonly string SpectrometerType = "";
		public readonly string DisplayName = "";
		public readonly CalibrationStrategy CalibrationStrategy;
		public readonly int OrderOfPolynomial;

		/// <summary>
		/// Converts the null result of the warning-showing loader into an exception, so a missing
		/// file both shows a dialog and throws. The whole table is reloaded from disk on every
		/// call.
		/// </summary>
		public static SpectrographInfoBase LoadSpectrographInfoFromCSVOrThrow(string aSpectrographType)
		{
			var loadedFromCSV = CalibrationGroupLoader.LoadSpectrographInfosFromCSVFileOrNullShowWarning() ??
			                    throw new SpectrographCSVException("Error loading Spectrograph Info Table");
			// Selects the row whose SpectrometerType equals aSpectrographType exactly, so the
			// comparison is case-sensitive; a null result is turned into an exception naming the
			// type.
			var info = loadedFromCSV.SingleOrNull(x => x.SpectrometerType == aSpectrographType) ?? throw new SpectrographCSVException(
				"Spectrograph type \"" + aSpectrographType + "\" not found in Spectrograph Info Table");
			return info;
		}
	}

	[Serializable]
	public class UHTSAndActonInfoBase : SpectrographInfoBase
	{
		public readonly int NumberOfPositionsOnCCDChip;
		public readonly double UnusedBorderPercent0To1;
		public readonly double AutoIntensityMaxCCDCts;
		public readonly double AutoIntensityOptimalCCDCts;
	}

	[Serializable]
	public class UHTSInfo : UHTSAndActonInfoBase
	{
		public readonly int HardwareID;
		public readonly bool FitFieldDistortion;
		public readonly bool FitFirstOrderSineCorrection;
		public readonly bool FitSecondOrderSineCorrection;
		public readonly bool FitCameraTiltAngle;
	}

	[Serializable]
	public class ActonInfo : UHTSAndActonInfoBase
	{
		public readonly string ModelName = "";
		public readonly float FocalLengthMM;
		public readonly float GammaGrad;
		public readonly float DeltaGrad;
	}

	[Serializable]
	public class FixedInfo : SpectrographInfoBase
	{
		public readonly string GratingName = "";
		public readonly int GroovesPerMM;
		public readonly double AutoIntensityMaxCCDCts;
		public readonly int NumberOfAccumulations;
		public readonly double MinimumIntensityforPeakFind;
		public readonly int NumberOfCCDPixels;
		public readonly double SizeOfCCDPixels;
	}

	/// <summary>
	/// Couples a named group with its spectrograph type, grating and emission line infos.
	/// </summary>
	public class CalibrationGroup
	{
		public readonly string GroupName;
		public readonly string SpectrographType;
		public readonly GratingGroovesPerMM GratingGrooves;
		public readonly IReadOnlyCollection<EmissionLineInfoBase> LineInfos;

		public CalibrationGroup(string groupName, string spectrographType, GratingGroovesPerMM gratingGrooves, IEnumerable<EmissionLineInfoBase> lineInfos)
		{
			GroupName = groupName;
			SpectrographType = spectrographType;
			GratingGrooves = gratingGrooves;
			// Copies the sequence into a new list, so later changes to the source do not reach
			// LineInfos and a lazy source is enumerated only once. A null lineInfos throws here.
			LineInfos = lineInfos.ToList().AsReadOnly();
		}
	}


	public static class CalibrationGroupLoader
	{
		public static IEnumerable<CalibrationGroup> LoadCalibrationGroupsFromCSVFilesOrNullShowWarning()
		{
			// The exception filter lets every other exception type, including other IOExceptions
			// and access errors, propagate to the caller unchanged.
			try
			{
				return LoadCalibrationGroupFromCSVFiles();
			}
			catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException || e is ElvoTraParseException)
			{
				DialogHelper.ShowWarning("Error loading calibration tables:\n\n" + e.Message, "ElvoTra Warning");
				return null;
			}
		}

		public static IEnumerable<CalibrationGroup>	LoadCalibrationGroupFromCSVFiles()
		{
			var atomFileName = ElvoTraDirectories.Instance.Service.Spectroscopy.AtomEmissionLinesFile;
			var ramanFileName = ElvoTraDirectories.Instance.Service.Spectroscopy.RamanPeaksFile;
			var uhtsCalFileName = ElvoTraDirectories.Instance.Service.Spectroscopy.UHTSCalDefFile;
			var actonCalFileName = ElvoTraDirectories.Instance.Service.Spectroscopy.ActonCalDefFile;
			var fixedCalFileName = ElvoTraDirectories.Instance.Service.Spectroscopy.FixedCalDefFile;

			// All five files are read before any parsing starts, so a missing file fails the call
			// before any parser work is done.
			var atomFileContent = File.ReadAllText(atomFileName);
			var ramanFileContent = File.ReadAllText(ramanFileName);
			var uhtsCalFileContent = File.ReadAllText(uhtsCalFileName);
			var actonCalFileContent = File.ReadAllText(actonCalFileName);
			var fixedCalFileContent = File.ReadAllText(fixedCalFileName);

			// The atom and Raman texts are parsed again for each of the three definition types.
			var uhtsGroups = CalibrationGroupParser.Parse<CalDefUHTSCSV>(uhtsCalFileContent, atomFileContent, ramanFileContent);
			var actonGroups = CalibrationGroupParser.Parse<CalDefActonCSV>(actonCalFileContent, atomFileContent, ramanFileContent);
			var fixedGroups = CalibrationGroupParser.Parse<CalDefFixedCSV>(fixedCalFileContent, atomFileContent, ramanFileContent);

			// ToList forces every parser result to be enumerated here, so a deferred parse error
			// is raised inside the caller's try block instead of later.
			return uhtsGroups.Concat(actonGroups).Concat(fixedGroups).ToList();
		}

		public static IEnumerable<SpectrographInfoBase> LoadSpectrographInfosFromCSVFileOrNullShowWarning()
		{
			try
			{
				return LoadSpectrographInfosFromCSVFiles();
			}
			catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException || e is ElvoTraParseException)
			{
				DialogHelper.ShowWarning("Error loading spectrograph info tables:\n\n" + e.Message, "ElvoTra Warning");
				return null;
			}
		}

		public static IEnumerable<SpectrographInfoBase> LoadSpectrographInfosFromCSVFiles()
		{
			// Loading runs in the order UHTS, Acton, fixed grating, and the first table that fails
			// stops the tables after it from being read.
			var uhtsList = loadUHTSTable().Cast<SpectrographInfoBase>();
			var actonList = loadActonTable().Cast<SpectrographInfoBase>();
			var fixedList = loadFixedGratingTable().Cast<SpectrographInfoBase>();
			// Materialized for the same reason as the calibration groups: errors surface inside
			// the wrapper's try block.
			return uhtsList.Concat(actonList).Concat(fixedList).ToList();
		}

		static IEnumerable<UHTSInfo> loadUHTSTable()
		{
			string uhtsInfoFileContent = File.ReadAllText(ElvoTraDirectories.Instance.Service.Spectroscopy.UHTSInfoFile);
			return CSVLoader.LoadCSV<UHTSInfo>(uhtsInfoFileContent);
		}

		static IEnumerable<ActonInfo> loadActonTable()
		{
			string actonInfoFileContent = File.ReadAllText(ElvoTraDirectories.Instance.Service.Spectroscopy.ActonInfoFile);
			var parsedList = CSVLoader.LoadCSV<ActonInfo>(actonInfoFileContent);
			return parsedList;
		}

		static IEnumerable<FixedInfo> loadFixedGratingTable()
		{
			string fixedInfoFileContent = File.ReadAllText(ElvoTraDirectories.Instance.Service.Spectroscopy.FixedInfoFile);
			return CSVLoader.LoadCSV<FixedInfo>(fixedInfoFileContent);
		}

		/// <summary>
		/// Loads only the fixed grating table, reporting failures with the same message text as the
		/// full spectrograph info load.
		/// </summary>
		public static IEnumerable<FixedInfo> LoadFixedGratingTableOrNullShowWarning()
		{
			try
			{
				return loadFixedGratingTable();
			}
			catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException || e is ElvoTraParseException)
			{
				DialogHelper.ShowWarning("Error loading spectrograph info tables:\n\n" + e.Message, "ElvoTra Warning");
				return null;
			}
		}

		public static IEnumerable<EmissionLineCSV> LoadEmissionLinesFromCSVFileOrNullShowWarning()
		{
            string atomFileName = ElvoTraDirectories.Instance.Service.Spectroscopy.AtomEmissionLinesFile;
            try
            {
				// Reading the file inside the try means a missing emission line file shows a
				// warning instead of throwing.
				var atomFileContent = File.ReadAllText(atomFileName);
				return CSVLoader.LoadCSV<EmissionLineCSV>(atomFileContent);
			}
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException || e is ElvoTraParseException)
            {
                DialogHelper.ShowWarning("Error loading emission line table:\n\n" + e.Message, "ElvoTra Warning");
                return null;
            }
		}
	}
}
