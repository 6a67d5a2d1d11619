using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Licensing;

namespace MiviDex
{
	internal static class LicenseInfoHelper
	{
		/// <summary>
		/// Creates a temporary file that contains the IDs of all loaded licenses and returns the file path, or null when there are no licenses.
		/// </summary>
		public static string CreateElvoTraLicenseInformationFileAndGetFileNameOrNull()
		{
			// Must run before Licenses is read, or the list may not hold the latest licenses.
			LicenseProvider.LoadLicenses(); //#MakeWebServiceRequest <-- This is necessary, when it is important to see the licenses of the license service.

			// No file is created when there are no licenses, and the caller gets null.
			if (!LicenseProvider.Licenses.Any())
				return null;

			var informationToWrite = "";

			var i = 0;
			foreach (var license in LicenseProvider.Licenses)
			{
				// Entries are numbered from 0 in the order they are listed.
				var prefix = "License " + i + " - ";
				informationToWrite += prefix + "LicenseID: " + license.License.LicenseID + "\n";
				informationToWrite += prefix + "ServiceID: " + license.License.ServiceID + "\n";

				// SystemID is written only when it has text.
				if (!string.IsNullOrWhiteSpace(license.License.SystemID))
					informationToWrite += prefix + "SystemID: " + license.License.SystemID + "\n";

				informationToWrite += "\n";

				i += 1;
			}

			// Same line-ending switch as in FileVersionsHelper.
			informationToWrite = informationToWrite.Replace("\n", "\r\n");
			var filePath = FileHelper.GetElvoTraTempFileName(".tmp");
			using (System.IO.StreamWriter writer = System.IO.File.CreateText(filePath))
			{
				writer.Write(informationToWrite);
			}

			return filePath;
		}
	}
}
