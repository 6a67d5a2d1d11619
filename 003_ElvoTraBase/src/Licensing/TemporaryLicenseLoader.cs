/*
 * Scans each drive for temporary license text files under an ElvoTraLicenses folder and turns each
 * file that parses into a LicenseEntry. The folder has three subfolders, Installable,
 * ValidAndInstallable and Valid, each searched recursively and tied to the TemporaryLicenseMode
 * passed to LicenseEntry.Create. Files that fail to parse are skipped, while any other exception
 * ends the scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElvoTra.Base.Licensing
{
	public static class TemporaryLicenseLoader
	{
		public static IEnumerable<LicenseEntry> LoadTemporaryLicensesFromAllDrives(IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces)
		{
			var licenseEntries = new List<LicenseEntry>();
			try
			{
				var allDrives = DriveInfo.GetDrives().ToList();
				foreach (var drive in allDrives)
				{
					// Each drive is searched under "<root>ElvoTraLicenses\"; the first exception
					// stops the scan of the remaining drives but keeps what was found so far.
					var licensesOnDrive = loadLicensesFromDirectory(drive.RootDirectory.FullName + "ElvoTraLicenses\\", aNetworkInterfaces);
					licenseEntries.AddRange(licensesOnDrive);
				}
			}
			catch (Exception ex)
			{
				Logger.Log(ex.ToString(), LogLevel.Warning);
			}
			return licenseEntries;
		}

		private static IEnumerable<LicenseEntry> loadLicensesFromDirectory(string aLicensesRootDir, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces)
		{
			var validAndInstallableLicenses = loadLicensesFromTextFiles(aLicensesRootDir, TemporaryLicenseMode.Installable, aNetworkInterfaces);
			var canBeValidAndInstallable = loadLicensesFromTextFiles(aLicensesRootDir, TemporaryLicenseMode.CanBeValidAndInstallable, aNetworkInterfaces);
			var potentiallyValidLicenses = loadLicensesFromTextFiles(aLicensesRootDir, TemporaryLicenseMode.CanBeValid, aNetworkInterfaces);
			// The result lists Valid entries first, then ValidAndInstallable and then Installable,
			// the reverse of the loading order.
			return potentiallyValidLicenses.Concat(canBeValidAndInstallable).Concat(validAndInstallableLicenses).ToList();
		}

		private static IEnumerable<LicenseEntry> loadLicensesFromTextFiles(string aRootDir, TemporaryLicenseMode aLoadMode, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces)
		{
			// Mode maps to folder as CanBeValid to "Valid", CanBeValidAndInstallable to
			// "ValidAndInstallable", and any other mode to "Installable", e.g.
			// "D:\ElvoTraLicenses\Valid\".
			var loadModeString = "Installable";
			if (aLoadMode == TemporaryLicenseMode.CanBeValid)
				loadModeString = "Valid";
			else if (aLoadMode == TemporaryLicenseMode.CanBeValidAndInstallable)
				loadModeString = "ValidAndInstallable";

			aRootDir = aRootDir + loadModeString + "\\";
			var ret = new List<LicenseEntry>();

			var txtFiles = FileLister.GetAllFileNames(aRootDir, FileLister.FileListMode.Recursive);
			foreach (var file in txtFiles)
			{
				// The read happens outside the try, so a read error propagates to the drive loop
				// and ends the scan of the remaining drives.
				var licenseString = File.ReadAllText(file);
				try
				{
					// Only the parse is guarded, so a file rejected by LicenseEntry.Create is
					// dropped without logging.
					var licenseEntry = LicenseEntry.Create(licenseString, aNetworkInterfaces, aLoadMode);
					ret.Add(licenseEntry);
				}
				catch { } //do nothing. We just don't add this license if Install mode fails
			}
			return ret;
		}
	}
}
