/*
 * Exports calibration records picked per grating in one of two ways: as a ZIP archive that holds
 * an index XML plus copies of the data files, or as tab-separated text put on the clipboard. It
 * also reads such archives back for display. Both export paths first match the given grating
 * identifiers against the index loaded by CalibrationDataLoaderSaver and keep only entries whose
 * data file still exists. When nothing is left, they show an information dialog instead of
 * exporting. ZIP creation stages files in a temp folder that is wiped before use and deleted after
 * zipping. ShowZippedReports extracts into its own temp folder and removes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectroscopyClient.SpectrographCalibration.Report;
// ReSharper disable InconsistentNaming

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
	public static class CalibrationDataExporter
	{
		/// <summary>
		/// The ZIP export keeps only the newest relevant entries per grating, chosen by
		/// GetNewestEntriesForGrating, while the clipboard export takes every successful entry.
		/// </summary>
		public static void ExportReportsOfGratings(IEnumerable<CalibrationIdentifierConfig> aGratingIdentifierConfigs)
		{
			var configsToSave = getEntriesToSave(aGratingIdentifierConfigs);

			if (!configsToSave.Any())
			{
				DialogHelper.ShowInformation("No Calibration Data found.", "ElvoTra Information");
				return;
			}

			exportToZIP(configsToSave);
		}

		public static void ExportReportsOfGratingsToCSV_InClipboard(IEnumerable<CalibrationIdentifierConfig> aGratingIdentifierConfigs)
		{
			var configsToSave = getAllSuccessfulEntries(aGratingIdentifierConfigs);

			if (!configsToSave.Any())
			{
				DialogHelper.ShowInformation("No Calibration Data found.", "ElvoTra Information");
				return;
			}

			exportToCSV_InClipboard(configsToSave);
		}

		/// <summary>
		/// Loads the index once and filters it for each identifier, so an identifier passed twice
		/// adds its entries twice.
		/// </summary>
		private static List<CalibrationManagerEntryConfig> getAllSuccessfulEntries(IEnumerable<CalibrationIdentifierConfig> aGratingIdentifierConfigs)
		{
			var allConfigs = CalibrationDataLoaderSaver.LoadAllEntries();
			var collectedConfigs = new List<CalibrationManagerEntryConfig>();
			foreach (var gratingIdentifierConfig in aGratingIdentifierConfigs)
			{
				var newConfigs = CalibrationDataLoaderSaver.GetConfigsWithIdentifier(gratingIdentifierConfig, allConfigs.Entries)
					.Where(x => x.CalibrationSuccessful)
					.Where(x => CalibrationDataLoaderSaver.CalibrationFileExists(x.FileNameHash));
				collectedConfigs.AddRange(newConfigs);
			}

			return collectedConfigs;
		}

		private static void exportToCSV_InClipboard(IEnumerable<CalibrationManagerEntryConfig> configsToExport)
		{
			var text = makeCSVTextFromConfigs(configsToExport);
			ClipboardHelper.SetTextOrShowException(text);

			DialogHelper.ShowInformation("Successfully exported calibration data to clipboard", "ElvoTra Information");
		}

		/// <summary>
		/// Writes one header line, then one tab-separated row for each spectrum that has a
		/// DeviationBefore. A data file missing at read time adds no rows, and the time stamp is
		/// written as Unix seconds.
		/// </summary>
		private static string makeCSVTextFromConfigs(IEnumerable<CalibrationManagerEntryConfig> configs)
		{
			var sb = new StringBuilder();
			sb.AppendLine(string.Join("\t", "Time Stamp", "Type", "Grating Nr.", "Emission WL", "Wanted Pixel", "Peak Pos", "Pixel Deviation", "nm Deviation"));
			foreach (var config in configs)
			{
				var calibData = CalibrationDataLoaderSaver.LoadCalibrationIfFileExists(config.FileNameHash);
				if (calibData != null)
				{
					// The cast to DateTimeOffset treats a Local or Unspecified DateTime as local
					// time, so for such values the seconds depend on the machine's time zone.
					var dateTime = ((DateTimeOffset)calibData.DateTimeConfig.DateTime).ToUnixTimeSeconds().ToString();
					var grating = calibData.Identifier.GratingNumberBased1.ToString();
					var type = calibData.Type.ToString();

					foreach (var spectrum in calibData.Spectra)
					{
						if (spectrum.DeviationBefore != null)
						{
							var wavelength = spectrum.EmissionLineNM.ToStringInvariant("f3");
							// The wanted pixel is the measured peak minus the deviation before: a
							// peak of 512.400 with a deviation of 2.100 gives 510.300.
							var wanted = (spectrum.PeakPixelPosition - spectrum.DeviationBefore.DeviationCCDPixels).ToStringInvariant("f3");
							var measured = spectrum.PeakPixelPosition.ToStringInvariant("f3");
							var devPix = spectrum.DeviationBefore.DeviationCCDPixels.ToStringInvariant("f3");
							var devNm = spectrum.DeviationBefore.DeviationNM.ToStringInvariant("f3");

							// For a calibration, the row reports the deviation left after
							// correction, and a spectrum without DeviationAfter is dropped. A
							// verification keeps the deviation before.
							if (calibData.Type == CalibrationType.Calibration)
							{
								if (spectrum.DeviationAfter == null) 
									continue;
								devPix = spectrum.DeviationAfter.DeviationCCDPixels.ToStringInvariant("f3");
								devNm = spectrum.DeviationAfter.DeviationNM.ToStringInvariant("f3");
							}

							sb.AppendLine(string.Join("\t", dateTime, type, grating, wavelength, wanted, measured, devPix, devNm));
						}
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// The existence filter runs after selection, so a chosen entry whose file is gone is
		/// removed rather than replaced by an older entry.
		/// </summary>
		private static List<CalibrationManagerEntryConfig> getEntriesToSave(IEnumerable<CalibrationIdentifierConfig> aGratingIdentifierConfigs)
		{
			var allConfigs = CalibrationDataLoaderSaver.LoadAllEntries();
			var collectedConfigs = new List<CalibrationManagerEntryConfig>();
			foreach (var gratingIdentifierConfig in aGratingIdentifierConfigs)
			{
				var newConfigs = GetNewestEntriesForGrating(CalibrationDataLoaderSaver.GetConfigsWithIdentifier(gratingIdentifierConfig, allConfigs.Entries));
				collectedConfigs.AddRange(newConfigs);
			}

			collectedConfigs = collectedConfigs.Where(x => CalibrationDataLoaderSaver.CalibrationFileExists(x.FileNameHash)).ToList();

			return collectedConfigs;
		}

		/// <summary>
		/// Keeps the newest successful calibration, and the newest successful verification only if
		/// it is newer than that calibration. It also keeps every failed entry dated at or after
		/// the newest successful calibration, or all failed entries when there is none, because
		/// oldestDate then stays at the oldest entry. Example: C1 on day 1 (ok), V1 on day 2
		/// (failed), C2 on day 3 (failed), V2 on day 4 (ok) gives [V2, C2, V1, C1].
		/// </summary>
		internal static CalibrationManagerEntryConfig[] GetNewestEntriesForGrating(IEnumerable<CalibrationManagerEntryConfig> aFoundEntries)
		{
			var toReturn = new List<CalibrationManagerEntryConfig>();
			// The early return is needed because Last() below throws on an empty sequence.
			if (!aFoundEntries.Any())
				return toReturn.ToArray();

			// ToList fixes the sorted order once, so the lookups below do not sort again.
			aFoundEntries = aFoundEntries.OrderByDescending(x => x.DateTimeConfig.DateTime).ToList();

			var newestVerification = aFoundEntries.FirstOrNull(x => x.Type == CalibrationType.Verification && x.CalibrationSuccessful);
			var newestCalibration = aFoundEntries.FirstOrNull(x => x.Type == CalibrationType.Calibration && x.CalibrationSuccessful);
			var oldestDate = aFoundEntries.Last().DateTimeConfig.DateTime;

			//store the newest successful calibration, add newest successful verification if it is older. This filters out the failed verifications of this "group" (group as in group of calibrations between two calibrations)
			if (newestCalibration != null)
			{
				oldestDate = newestCalibration.DateTimeConfig.DateTime;
				toReturn.Add(newestCalibration);
			}

			if (newestVerification != null)
			{
				// A verification older than the newest calibration belongs to an earlier group and
				// is left out.
				if (newestCalibration == null || newestCalibration.DateTimeConfig.DateTime < newestVerification.DateTimeConfig.DateTime)
				{
					toReturn.Add(newestVerification);
				}
			}

			//Find failed calibs that are newer than the newest successful "group"
			var failedCalibrations = aFoundEntries.Where(x => !x.CalibrationSuccessful && x.DateTimeConfig.DateTime >= oldestDate).ToList();
			// This includes both failed calibrations and failed verifications, and >= keeps a
			// failed entry with exactly the calibration's timestamp.
			toReturn.AddRange(failedCalibrations);

			toReturn = toReturn.OrderByDescending(x => x.DateTimeConfig.DateTime).ToList();

			return toReturn.ToArray();
		}

		/// <summary>
		/// Cancelling the dialog returns without a message. An existing file at the chosen path is
		/// deleted first because ZipFile.CreateFromDirectory throws when the destination exists.
		/// </summary>
		private static void exportToZIP(IEnumerable<CalibrationManagerEntryConfig> aConfigsToSave)
		{
			var fileName = CreateZIPFileNameWithDate();
			var defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			var selectedFileName = SaveFileDialog.ShowAndGetFileNameOrNull("Export to ZIP", FileFilters.ZIP, defaultPath, fileName);
			if (selectedFileName == null)
				return;

			var fileNameWithExtension = selectedFileName;

			if (File.Exists(fileNameWithExtension))
				File.Delete(fileNameWithExtension);

			createZIPFileFromConfigsWithProgress(aConfigsToSave, fileNameWithExtension);

			DialogHelper.ShowInformation("Successfully saved calibration data ZIP file", "ElvoTra Information");
		}

		public static string CreateZIPFileNameWithDate()
		{
			return "ElvoTraCalibrationDataFile_" + StringHelper.GetDateAndTimeStringForFileNameNoSpaces() + ".zip";
		}

		private static void createZIPFileFromConfigsWithProgress(IEnumerable<CalibrationManagerEntryConfig> aConfigsToSave, string aZIPFileName)
		{
			// Runs the archive creation as a progress task and hands its progress reporter
			// through.
			ProgressHelper.ShowRunTask("Collecting Data", progress => { createZIPFileFromConfigs(aConfigsToSave, aZIPFileName, progress); });
		}

		/// <summary>
		/// Creates the newest python calibration configs + lists as a zip file
		/// </summary>
		/// <param name="aZIPFileName">The file name</param>
		/// <param name="aProgress">The progress indicator</param>
		public static void CreateZIPFromAllNewestGratings(string aZIPFileName, ICombinedProgress aProgress)
		{
			// Groups all index entries by identifier with the identifier comparer, applies the
			// same newest selection to each group and drops entries without a data file.
			createZIPFileFromConfigs(CalibrationDataLoaderSaver
                .LoadAllEntries()
                .Entries.GroupBy(x => x.Identifier, CalibrationIdentifierConfig.Comparer)
                .ToList()
                .SelectMany(x => GetNewestEntriesForGrating(x).ToList())
                .Where(x => CalibrationDataLoaderSaver.CalibrationFileExists(x.FileNameHash)).ToList(), aZIPFileName, aProgress);
		}

		/// <summary>
		/// Writes a reduced index that holds only the exported entries, under the same file name as
		/// the real index, then copies each data file under its hash name and zips the folder. The
		/// extracted layout therefore matches what the loaders expect. aConfigsToSave is enumerated
		/// several times, so a lazy sequence would be evaluated again each time.
		/// </summary>
		private static void createZIPFileFromConfigs(IEnumerable<CalibrationManagerEntryConfig> aConfigsToSave, string aZIPFileName, ICombinedProgress aProgress)
		{
			var tempPath = ElvoTraDirectories.ElvoTraTempPath + @"CalibrationDataExport\";
			// Wiping leftovers keeps files from an earlier run out of the archive and stops
			// File.Copy failing on an existing target.
			if (Directory.Exists(tempPath))
				Directory.Delete(tempPath, true);

			Directory.CreateDirectory(tempPath);

			aProgress.DetailText.Report("Saving Index File");
			var tempManager = new CalibrationManagerConfig();
			tempManager.Entries = aConfigsToSave.ToList();
			var indexFileName = Path.GetFileName(CalibrationDataLoaderSaver.ConfigIndexFileName);
			PersistenceXMLSaver.SaveConfigToXMLFile(tempPath + indexFileName, tempManager);

			aProgress.DetailText.Report("Saving Data Files");
			// One progress step is counted per copied data file.
			var progressReportSteps = new ProgressReportSteps(aConfigsToSave.Count(), aProgress.Percentage);
			foreach (var config in aConfigsToSave)
			{
				var sourceFileName = CalibrationDataLoaderSaver.ConfigPath + config.FileNameHash;
				var calibDataFileName = tempPath + config.FileNameHash;
				File.Copy(sourceFileName, calibDataFileName);

				progressReportSteps.AddToCurrentStep(1);
			}

			aProgress.DetailText.Report("Creating ZIP File");
			// If anything here throws, the temp folder remains and is wiped by the check above on
			// the next run.
			ZipFile.CreateFromDirectory(tempPath, aZIPFileName);
			Directory.Delete(tempPath, true);
		}

		/// <summary>
		/// The extracted folder is deleted once ShowList returns, and also on the early return for
		/// a missing index.
		/// </summary>
		public static void ShowZippedReports()
		{
			var fileName = OpenFileDialog.ShowAndGetFileNameOrNull("Select a CalibrationData ZIP File", "Calibration Data ZIP Files|*.zip", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
			if (fileName == null)
				return;

			var tempPath = ElvoTraDirectories.ElvoTraTempPath + @"CalibrationDataImport\";

			if (Directory.Exists(tempPath))
				Directory.Delete(tempPath, true);

			Directory.CreateDirectory(tempPath);
			try
			{
				ZipFile.ExtractToDirectory(fileName, tempPath);

				var indexFileName = tempPath + Path.GetFileName(CalibrationDataLoaderSaver.ConfigIndexFileName);
				if (!File.Exists(indexFileName))
				{
					DialogHelper.ShowError("Index File not found in ZIP", "ElvoTra Error");
					return;
				}

				var loadedEntries = PersistenceXMLLoader.LoadConfigFromXmlFile<CalibrationManagerConfig>(indexFileName);

				// Passing tempPath makes the existence check look in the extracted folder instead
				// of ConfigPath.
				var entryData = loadedEntries.Entries
					.Where(x => CalibrationDataLoaderSaver.CalibrationFileExists(x.FileNameHash, tempPath))
					.ToList()
					.Select(x => new ReportSelectorEntryVM(x, x.ToDisplayString()))
					.ToList();

				ReportSelector.ShowList(entryData, "Select ZIP File Content",tempPath);
			}
			finally
			{
				Directory.Delete(tempPath, true);
			}
		}

		/// <summary>
		/// Loads every archive inside one progress task, then opens one report per archive, titled
		/// with its path.
		/// </summary>
		public static void ShowAllConfigsFromAllZips(string[] aZIPFileNames)
		{
			var allConfigTitles = ProgressHelper.ShowRunTask("Loading Configs",
				() => aZIPFileNames.Select(x => loadZip(x)).ToArray());

			foreach (var configsAndTitle in allConfigTitles)
			{
				ReportDisplayer.Show(configsAndTitle.Configs, "Report - "+configsAndTitle.Title);
			}
		}

		/// <summary>
		/// Pairs the data configs read from one archive with the archive path, which serves as the
		/// report title.
		/// </summary>
		record CalibDataConfigsAndTitle(CalibrationDataConfig[] Configs, string Title);
		/// <summary>
		/// Reads straight from the archive without extracting. Single throws unless exactly one
		/// root entry has the index name. Data entries are matched by Name alone, and index entries
		/// without a matching file are skipped through null and NotNull.
		/// </summary>
		private static CalibDataConfigsAndTitle loadZip(string aZipFileName)
		{
			using (var zip = ZipFile.OpenRead(aZipFileName)) {
				var indexFileName = "_SpectrographCalibrationsIndex.xml";
				var indexStream = zip.Entries.Single(x => x.FullName == indexFileName).Open();
				var indexConfig = PersistenceXMLLoader.LoadConfigFromXmlFile<CalibrationManagerConfig>(indexStream);
				// The index stream is closed before the data entries are opened.
				indexStream.Close();

				var configs = indexConfig.Entries
					.Select(x =>
					{
						var data = zip.Entries.FirstOrNull(y => y.Name == x.FileNameHash);
						if (data == null)
							return null;
						using var stream = data.Open();
						var configLoaded = PersistenceXMLLoader.LoadConfigFromXmlFile<CalibrationDataConfig>(stream);
						return configLoaded;
					})
					.NotNull()
					.ToArray();

					return new CalibDataConfigsAndTitle(configs,aZipFileName);
			}
		}
	}
}
