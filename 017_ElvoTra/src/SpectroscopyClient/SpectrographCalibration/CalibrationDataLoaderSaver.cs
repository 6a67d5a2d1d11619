/*
 * Keeps an XML index of calibration records beside the data files. Each calibration is stored in
 * its own XML file, named by a random string that is recorded in its index entry.
 * AddCalibrationAndSave writes the data file first, then appends the entry and rewrites the whole
 * index. The other methods read the index, or check for and load data files under ConfigPath or a
 * given root folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
	public static class CalibrationDataLoaderSaver
	{
		//Save
		public static string ConfigIndexFileName = ElvoTraDirectories.Instance.Service.Spectroscopy.SpectrographCalibrationsIndexFile;
		/// <summary>
		/// The trailing backslash is needed because file paths are built by plain concatenation of
		/// ConfigPath and the hash.
		/// </summary>
		public static string ConfigPath = Path.GetDirectoryName(ElvoTraDirectories.Instance.Service.Spectroscopy.SpectrographCalibrationsIndexFile) + @"\";


		public static void AddCalibrationAndSave(CalibrationDataConfig aConfig)
		{

			var managerConfig = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<CalibrationManagerConfig>(ConfigIndexFileName);

			// A 10-character random name, unique among the names already in the index.
			var hash = StringHelper.GetUniqueStrongRandomStringOrThrow(managerConfig.Entries.Select(x => x.FileNameHash).ToList(), 10);

			PersistenceXMLSaver.SaveConfigToXMLFile(ConfigPath+hash, aConfig);
			var entryConfig = new CalibrationManagerEntryConfig();
			entryConfig.Identifier = aConfig.Identifier;
			entryConfig.DateTimeConfig.DateTime = aConfig.DateTimeConfig.DateTime;
			entryConfig.FileNameHash = hash;

			entryConfig.Type = aConfig.Type;
			// Success means no overall calculation error and no spectrum error. With no spectra,
			// All returns true.
			entryConfig.CalibrationSuccessful = aConfig.CalibrationCalculationError == null && aConfig.Spectra.All(x => x.Error == null);
			managerConfig.Entries.Add(entryConfig);
			PersistenceXMLSaver.SaveConfigToXMLFile(ConfigIndexFileName, managerConfig);
		}

		public static CalibrationManagerConfig LoadAllEntries()
		{
			var loadedConfig = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<CalibrationManagerConfig>(ConfigIndexFileName);

			return loadedConfig;
		}

		public static CalibrationManagerEntryConfig[] GetConfigsWithIdentifier(CalibrationIdentifierConfig aIdentifier, IEnumerable<CalibrationManagerEntryConfig> aConfigs)
		{
			return aConfigs.Where(x => x.Identifier.IsEqualTo(aIdentifier)).ToArray();
		}

		/// <summary>
		/// aRootPath is concatenated directly, so it must end with a separator. Returns null when
		/// the file is missing.
		/// </summary>
		public static CalibrationDataConfig? LoadCalibrationIfFileExists(string aFileNameHash, string? aRootPath = null)
		{
			var rootPath = ConfigPath;
			if (aRootPath != null)
				rootPath = aRootPath;

			var fileName = rootPath + aFileNameHash;
			if (File.Exists(fileName))
			{
				return PersistenceXMLLoader.LoadConfigFromXmlFile<CalibrationDataConfig>(fileName);
			}

			return null;
		}

		public static bool CalibrationFileExists(string aFileNameHash, string? aRootPath = null)
		{
			var rootPath = ConfigPath;
			if (aRootPath != null)
				rootPath = aRootPath;

			var fileName = rootPath + aFileNameHash;
			return File.Exists(fileName);
		}
	}
}
