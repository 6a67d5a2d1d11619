/*
 * Defines the two configuration types stored in the XML license file, with each type and field
 * tagged by an ElvoTraSave attribute. It also provides an importer that reads the same data from
 * the older tag-file format. ImportLicenses makes up to five attempts, and each successful read
 * goes through loadLicensesFromTagFile, which checks the header and root tag before reading
 * indexed keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.Persistence.WipFileReader;

namespace ElvoTra.Base.Licensing
{
	[ElvoTraSave("B919DA9F-458F-4C03-B50C-AB178AAB0BB5")]
	public class LicenseManagerConfiguration
	{
		[ElvoTraSave("295F83B4-E365-4510-9DEC-F613134AACF7")]
		public List<LicenseEntryConfiguration> Licenses = new List<LicenseEntryConfiguration>();
	}

	[ElvoTraSave("3DB0000E-649D-4718-92F7-4A4A4C744E1A")]
	public class LicenseEntryConfiguration
	{
		[ElvoTraSave("B62FEDE4-4D14-459B-B5FC-2D324803B650")]
		public string InstallDateString;

		[ElvoTraSave("FCFA970E-07FF-4F05-8B4A-A64A9CA4AAED")]
		public bool IsDisabled;

		[ElvoTraSave("FC4367AC-15F7-4C63-BBCC-F9000153EC5B")]
		public string EncryptedLicenseString;
	}

	public static class LicenseWPSImporter
	{
		public static IEnumerable<LicenseEntryConfiguration> ImportLicenses(string aLicenseFileName)
		{
			var retList = new List<LicenseEntryConfiguration>();

			// There are at most five attempts. A missing file is logged and followed by a 50 ms
			// wait, and an exception is logged and retried at once. After five failures the empty
			// list is returned.
			for (var j = 0; j < 5; j++)
			{
				try
				{
					if (System.IO.File.Exists(aLicenseFileName))
					{
						//read with reader (so that the file gets closed at the end of loading)
						using (var reader = new TagFileReader(aLicenseFileName, true))
						{
							// The whole list is built before assignment, so a failure partway
							// through leaves retList empty.
							retList = loadLicensesFromTagFile(reader).ToList();
							break;
						}
					}
					else
					{
						Logger.Log("License File does not exist or access problem: \"" + aLicenseFileName + "\"", LogLevel.Info);
						System.Threading.Thread.Sleep(50);
					}
				}
				catch (Exception ex)
				{
					Logger.LogWithCall("Exception Loading License File: " + ex, LogLevel.Error);
				}
			}
			return retList;
		}

		private static IEnumerable<LicenseEntryConfiguration> loadLicensesFromTagFile(TagFileReader r)
		{
			// A wrong identification or root tag throws, which the retry loop catches; such a file
			// is tried five times and then yields an empty list.
			if (r.Identification != "WIT_LICE")
				throw new TagFileReadException("License File Wrong Identification: \"" + r.Identification + "\"");

			if (r.RootTag.TagName != "ElvoTra Licenses")
				throw new TagFileReadException("License File Wrong Root Tag Name: \"" + r.RootTag.TagName + "\"");

			// The count drives indexed keys, e.g. a count of 2 reads License0, InstallDate0,
			// LicenseDisabledOverride0 and then the same keys with index 1.
			var numberOfLicenses = r.RootTag.ReadValue<Int32>("Number of Licenses", null);

			var configurations = new List<LicenseEntryConfiguration>();
			for (var i = 0; i < numberOfLicenses; ++i)
			{
				var licenseString = r.RootTag.ReadString("License" + i, null);
				// A missing install date becomes "Unknown" and a missing override becomes false,
				// while the license string has no default.
				var dateString = r.RootTag.ReadString("InstallDate" + i, "Unknown");
				var overrideValue = r.RootTag.ReadValue<Boolean>("LicenseDisabledOverride" + i, false);
				var config = new LicenseEntryConfiguration
				{
					EncryptedLicenseString = licenseString,
					InstallDateString = dateString,
					IsDisabled = overrideValue
				};
				configurations.Add(config);
			}
			return configurations;
		}
	}
}
