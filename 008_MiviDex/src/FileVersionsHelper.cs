/*
 * Builds a text report of file names and file versions for the suite's program folder plus a fixed
 * list of system DLLs and drivers, writes it to a temporary file and returns that path. Candidates
 * come from the root of the program path, filtered by extension, followed by the fixed list. Each
 * entry gets a name line, a version line and a separator. Missing or unreadable files still
 * appear, with a placeholder as their version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ElvoTra.Base;
using Persistence = ElvoTra.Base.Persistence;

namespace MiviDex
{
	/// <summary>
	/// Helper class for creating a file that contains file versions, e.g.
	/// * ElvoTra.SpectroscopyClient.dll: 6.1.3.26
	/// * ElvoTra.UI.dll: 6.1.5.175
	/// </summary>
	internal static class FileVersionsHelper
	{
		/// <summary>
		/// Creates a temporary file that contains file versions and return the file path.
		/// </summary>
		public static string CreateTempFileVersionsFileAndGetFileName(IProgress<string> aProgress)
		{
			var informationToWrite = "";

			var fileNamesAndVersionsToBeWritten = new List<string>();
			Func<string, bool> isExeOrDLL = (s => s.EndsWithIgnoreCase(".exe") || s.EndsWithIgnoreCase(".dll") || s.EndsWithIgnoreCase(".bpl") || s.EndsWithIgnoreCase(".sys"));
			// Only files directly in the program path are listed, kept when their name ends in
			// .exe, .dll, .bpl or .sys, ignoring case.
			var allExeAndDll = FileLister.GetAllFileNames(Persistence.ElvoTraDirectories.Instance.ElvoTraSuiteProgramPath, FileLister.FileListMode.OnlyRootPath, aProgress).Where(s => isExeOrDLL(s)).ToList();

			var additionalParameters = new List<string>();
			// A backslash is appended so the names below can be concatenated directly, e.g. the
			// SystemX86 folder plus "\" plus "falcon.dll".
			var x86path = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + "\\";
			var x64path = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\";
			additionalParameters.Add(x86path + "falcon.dll");
			additionalParameters.Add(x64path + "falcon_64.dll");	// Falcon dll
			additionalParameters.Add(x86path + "falcavi.dll");
			additionalParameters.Add(x86path + "FlcVfW32.dll");
			additionalParameters.Add(x86path + "IdsHook.dll");
			additionalParameters.Add(x86path + "ijl15.dll");
			additionalParameters.Add(x86path + "borlndmm.dll");
			additionalParameters.Add(x86path + "cc3280.dll");
			additionalParameters.Add(x86path + "cc3280mt.dll");
			additionalParameters.Add(x86path + "rtl100.dll");
			additionalParameters.Add(x86path + "vcl100.dll");
			additionalParameters.Add(x86path + "vclx100.dll");
			additionalParameters.Add(x86path + "libusb0.dll");
			additionalParameters.Add(x64path + "Drivers\\CyUSB.sys");
			additionalParameters.Add(x64path + "Drivers\\CyUSB3.sys");
			additionalParameters.Add(x64path + "Drivers\\libusb0.sys");
			additionalParameters.Add(x64path + "Drivers\\atmcdwdm.sys");
			additionalParameters.Add(x64path + "Drivers\\falcaud.sys"); // Falcon driver
			additionalParameters.Add(x64path + "Drivers\\falcon.sys"); // Falcon driver
			additionalParameters.Add(x64path + "Drivers\\falcaud_64.sys"); // Falcon driver
			additionalParameters.Add(x64path + "Drivers\\falcon_64.sys "); // Falcon driver

			// Program files come first, then the fixed list, and the report keeps this order.
			fileNamesAndVersionsToBeWritten.AddRange(allExeAndDll);
			fileNamesAndVersionsToBeWritten.AddRange(additionalParameters);

			foreach (var file in fileNamesAndVersionsToBeWritten)
			{
				informationToWrite += "File Name: \"" + file + "\"\n";

				// This default stays when the file is missing, or when reading its version info
				// throws before the next assignment.
				var versionText = "File does not exist or no access";
				if (File.Exists(file))
				{
					// Progress is reported only for files that exist, passing the full path.
					aProgress.Report(file);
					try
					{
						var versionInfo = FileVersionInfo.GetVersionInfo(file);
						versionText = "Could not get File Version Info Size";
						if (versionInfo != null)
							versionText = versionInfo.FileVersion;
					}
#pragma warning disable CC0004 // Catch block cannot be empty
					catch { }
#pragma warning restore CC0004 // Catch block cannot be empty
				}

				informationToWrite += "File Version: " + versionText + "\n";
				informationToWrite += "------------------------------------------------\n";
			}

			// Lines are built with "\n" and switched to "\r\n" in one pass at the end.
			informationToWrite = informationToWrite.Replace("\n", "\r\n");
			// The caller receives this path and is responsible for the temporary file afterwards.
			var filePath = FileHelper.GetElvoTraTempFileName(".tmp");
			using (StreamWriter writer = File.CreateText(filePath))
			{
				writer.Write(informationToWrite);
			}

			return filePath;
		}
	}
}
