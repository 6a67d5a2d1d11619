/*
 * Reads and writes the current calibration file and selects entries from it. Each add or remove
 * call loads the whole file, edits the entry list and saves it back, so no config is held between
 * calls. Lookups filter entries by spectrograph and CCD identifier, then by the result type that
 * matches the spectrograph kind, and key them by grating number. A separate class pairs a
 * calibration result with its date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectrographService.Contracts
{
	public static class CurrentCalibrationConfigLoaderSaver
	{
		/// <summary>
		/// Resolved once when the class is first used; every load and save uses this path.
		/// </summary>
		private static readonly string currentCalibrationFileName = ElvoTraDirectories.Instance.Service.Spectroscopy.CurrentSpectrographCalibrationFile;

		public static CurrentCalibrationConfig LoadFromFile()
		{
			return PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<CurrentCalibrationConfig>(currentCalibrationFileName);
		}

		public static void SaveToFile(CurrentCalibrationConfig aConfig)
		{
			PersistenceXMLSaver.SaveConfigToXMLFile(currentCalibrationFileName, aConfig);
		}

		public static IEnumerable<CurrentCalibrationEntryConfig> GetCalibrationEntriesForSpectrographAndCCDSerialNumber(CurrentCalibrationConfig aConfig, string aSpectrographIdentifier, string aCCDIdentifier)
		{
			// Entries without an identifier are skipped before their spectrograph and CCD
			// identifiers are compared.
			return aConfig.Entries
				.Where(aConfigEntry => aConfigEntry.Identifier != null)
				.Where(aConfigEntry => aConfigEntry.Identifier.SpectrographIdentifier.Equals(aSpectrographIdentifier) && aConfigEntry.Identifier.CCDIdentifier.Equals(aCCDIdentifier))
				.ToList();
		}

		public static void AddOrReplaceEntryAndSave(CurrentCalibrationEntryConfig aEntryToSave)
		{
			CurrentCalibrationConfig config = LoadFromFile();
			// Replacement is keyed on the identifier; if nothing matches, or the identifier is
			// null, the entry is only appended.
			CurrentCalibrationEntryConfig oldEntry = findEntryOrNull(config, aEntryToSave.Identifier);
			if (oldEntry != null)
			{
				config.Entries.Remove(oldEntry);
			}
			// The new entry always goes to the end of the list, even when it replaces an existing
			// one.
			config.Entries.Add(aEntryToSave);
			SaveToFile(config);
		}

		public static void RemoveEntryAndSave(CalibrationIdentifierConfig aIdentifier)
		{
			CurrentCalibrationConfig config = LoadFromFile();
			CurrentCalibrationEntryConfig oldEntry = findEntryOrNull(config, aIdentifier);
			if (oldEntry != null)
			{
				config.Entries.Remove(oldEntry);
			}
			// The file is rewritten even when no entry was removed.
			SaveToFile(config);
		}

		private static CurrentCalibrationEntryConfig findEntryOrNull(CurrentCalibrationConfig aConfig, CalibrationIdentifierConfig aIdentifier)
		{
			if (aIdentifier == null)
			{
				return null;
			}
			// Entries with null identifiers are excluded before IsEqualTo is called on them.
			return aConfig.Entries
				.Where(x => x.Identifier != null)
				.SingleOrNull(x => x.Identifier.IsEqualTo(aIdentifier));
		}

		public static IDictionary<GratingNr, CurrentCalibrationEntryConfig> GetGratingCalibrationsFromCurrentCalibrationFile(string SpectrographIdentifier, string CCDCameraIdentifier, SpectrographInfoBase spectrographInfo)
		{
			var calibrationEntries = GetCalibrationEntriesForSpectrographAndCCDSerialNumber(LoadFromFile(), SpectrographIdentifier, CCDCameraIdentifier);
			IDictionary<GratingNr, CurrentCalibrationEntryConfig> gratingCalibrationPerCalibrationEntry = new Dictionary<GratingNr, CurrentCalibrationEntryConfig>();

			// The result type filter keeps only calibrations of the matching spectrograph kind;
			// any other info type yields an empty dictionary.
			if (spectrographInfo is ActonInfo)
			{
				calibrationEntries = calibrationEntries.Where(entry => entry.CalibrationResult is ActonSpectrographCalibrationResultConfig).ToList();
				foreach (var entry in calibrationEntries)
				{
					// GratingNumberBased1 is converted with GratingNumberFromIntBased1; if two
					// entries share a grating number, the later one in the file overwrites the
					// earlier one.
					gratingCalibrationPerCalibrationEntry[Grating.GratingNumberFromIntBased1(entry.Identifier.GratingNumberBased1)] = entry;
				}
			}
			else if (spectrographInfo is FixedInfo)
			{
				calibrationEntries = calibrationEntries.Where(entry => entry.CalibrationResult is FixedGratingCalibrationResultConfig).ToList();
				foreach (var entry in calibrationEntries)
				{
					gratingCalibrationPerCalibrationEntry[Grating.GratingNumberFromIntBased1(entry.Identifier.GratingNumberBased1)] = entry;
				}
			}
			else if (spectrographInfo is UHTSInfo)
			{
				calibrationEntries = calibrationEntries.Where(entry => entry.CalibrationResult is UHTSSpectrographCalibrationResultConfig).ToList();
				foreach (var entry in calibrationEntries)
				{
					gratingCalibrationPerCalibrationEntry[Grating.GratingNumberFromIntBased1(entry.Identifier.GratingNumberBased1)] = entry;
				}
			}

			return gratingCalibrationPerCalibrationEntry;
		}
	}


	public class SpectrographCalibration_And_Date
	{
		public readonly SpectrographCalibration_Result CalibrationResult;
		public readonly DateTime CalibrationDate;

		public SpectrographCalibration_And_Date(SpectrographCalibration_Result calibrationResult, DateTime calibrationDate)
		{
			CalibrationResult = calibrationResult;
			CalibrationDate = calibrationDate;
		}
	}
}
