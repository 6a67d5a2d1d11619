/*
 * Loads the stored licenses from the XML license file and converts each stored configuration into
 * a LicenseEntry for the given network interfaces. When the XML file is missing, it imports the
 * older tag-file format instead. Entries that are invalid and marked for auto-delete are dropped,
 * and the XML file is rewritten when needed. Both file paths are read once from ElvoTraDirectories
 * when the type is initialized. SaveLicenses writes the XML file and leaves out temporary entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.Persistence.WipFileReader;

namespace ElvoTra.Base.Licensing
{
	public class LoaderSaver
	{
		private static readonly string licenseFile = ElvoTraDirectories.Instance.ElvoTraSuiteLicenseFile;
		private static readonly string oldLicenseFile = ElvoTraDirectories.Instance.ElvoTraSuiteOldLicenseWIPFile;

		public static IEnumerable<LicenseEntry> LoadOldOrNewLicensesAndRemoveAutoDeletes(IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces)
		{
			var (newFormatIsNeeded, loadedConfigs) = loadOrImportOldLicenses();
			var loadedlicenses = convertConfigsToLicenseEntries(aNetworkInterfaces, loadedConfigs);
			// The removal flag is discarded; the checks below compare against loadedlicenses, the
			// list before any auto-delete removal.
			var (_, newFormatLicenses) = checkAndRemoveAutoDeletes(loadedlicenses);

			// True when some stored encrypted string is not reproduced exactly as the
			// EncryptedBase32Text of any loaded entry, which forces a rewrite.
			var isInvalidForSystem = loadedConfigs.Any(x => !loadedlicenses.Any(y => y.License.EncryptedBase32Text == x.EncryptedLicenseString));
			var doesntHaveSameCountOrIsInvalid = loadedConfigs.Count() != loadedlicenses.Count || isInvalidForSystem;
			if (newFormatIsNeeded || doesntHaveSameCountOrIsInvalid)
			{
				SaveLicenses(newFormatLicenses);
			}
			return newFormatLicenses;
		}

		public static IEnumerable<LicenseEntry> LoadOldLicenses(IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces)
		{
			var configs = LicenseWPSImporter.ImportLicenses(oldLicenseFile);
			return convertConfigsToLicenseEntries(aNetworkInterfaces, configs);
		}

		private static (bool, IEnumerable<LicenseEntryConfiguration>) loadOrImportOldLicenses()
		{
			IEnumerable<LicenseEntryConfiguration> configs;
			var needsToBeSaved = false;
			// Without the XML file, the old file is imported and the result is flagged for saving,
			// so the first load migrates it to the XML format.
			if (!File.Exists(licenseFile))
			{
				configs = LicenseWPSImporter.ImportLicenses(oldLicenseFile);
				needsToBeSaved = true;
			}
			else
			{
				configs = loadLicensesFromFile(licenseFile);
			}
			return (needsToBeSaved, configs);
		}

		private static (bool, IEnumerable<LicenseEntry>) checkAndRemoveAutoDeletes(IEnumerable<LicenseEntry> aSuiteLicenses)
		{
			var hasRemovedAutoDeletes = false;
			// Only entries that are both invalid and marked AutoDelete are removed; Except then
			// drops them by LicenseEntry equality.
			var toRemove = aSuiteLicenses.Where(x => !x.License.IsValid && x.License.AutoDelete).ToList();
			if (toRemove.Any())
			{
				aSuiteLicenses = aSuiteLicenses.Except(toRemove).ToList();
				hasRemovedAutoDeletes = true;
			}
			return (hasRemovedAutoDeletes, aSuiteLicenses);
		}

		private static List<LicenseEntry> convertConfigsToLicenseEntries(IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces, IEnumerable<LicenseEntryConfiguration> aConfigs)
		{
			return aConfigs.Select(x => ConfigToEntry(x, aNetworkInterfaces)).ToList();
		}

		public static LicenseEntry ConfigToEntry(LicenseEntryConfiguration aLicenseConfig, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces)
		{
			// The install date string is parsed here, including the "Unknown" default the
			// old-format importer assigns when no date is stored.
			return LicenseEntry.CreateLoaded(
				aLicenseConfig.EncryptedLicenseString,
				LicenseEntryHelper.ElvoTraDateStringToDateTime(aLicenseConfig.InstallDateString),
				aLicenseConfig.IsDisabled,
				aNetworkInterfaces);
		}

		private static IEnumerable<LicenseEntryConfiguration> loadLicensesFromFile(string aFileName)
		{
			// Both configuration types are registered so the XML loader can construct them;
			// SaveLicenses repeats the same registration for writing.
			var typeFactory = new TypeFactory();
			typeFactory.RegisterType<LicenseManagerConfiguration>();
			typeFactory.RegisterType<LicenseEntryConfiguration>();
			return PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<LicenseManagerConfiguration>(aFileName, typeFactory).Licenses;
		}

		public static void SaveLicenses(IEnumerable<LicenseEntry> aLicenses)
		{
			var entries = new LicenseManagerConfiguration();
			// Temporary entries are never persisted; every other entry is written with its
			// encrypted text, install date and disabled flag.
			entries.Licenses = aLicenses.Where(x => !x.IsTemporary).Select(x => new LicenseEntryConfiguration()
			{
				EncryptedLicenseString = x.License.EncryptedBase32Text,
				InstallDateString = LicenseEntryHelper.ElvoTraDateTimeToDateString(x.License.InstallDate),
				IsDisabled = x.IsDisabled
			}).ToList();

			var typeFactory = new TypeFactory();
			typeFactory.RegisterType<LicenseManagerConfiguration>();
			typeFactory.RegisterType<LicenseEntryConfiguration>();
			// The whole file is rewritten from this list, so any license not passed in is gone
			// from it afterwards.
			PersistenceXMLSaver.SaveConfigToXMLFile(licenseFile, entries, typeFactory);
		}
	}
}
