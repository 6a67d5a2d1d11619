namespace ElvoTra.Base
{
	using System;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows;
	using ElvoTra.PInvoke.Memory.Diagnostics;

	public static class ElvoTraAbout
	{
		public static void ShowDialog()
		{
			ElvoTraWindow window = new ElvoTraWindow();
			WindowHelper.SetOwnerToMainWindow(window);
			// Topmost keeps the dialog above other windows while it is open.
			window.Topmost = true;

			window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			window.SizeToContent = SizeToContent.WidthAndHeight;
			window.Title = $"About {ElvoTraApplicationNameAndVersion.ApplicationName}";

			ElvoTraAboutView view = new ElvoTraAboutView();
			// Building the view model reads the embedded license text, so a missing resource
			// throws here and the dialog is never shown.
			view.DataContext = createVM();
			window.Content = view;

			window.ShowDialog();
		}

		private static ElvoTraAboutVM createVM()
		{
			ElvoTraAboutVM aboutVM = new ElvoTraAboutVM()
			{
				ApplicationName = ElvoTraApplicationNameAndVersion.ApplicationName,
				ApplicationCopyright = getAssemblyCopyrightAttribute(),
				ApplicationShortVersion = ElvoTraApplicationNameAndVersion.ApplicationShortVersion,
				ApplicationBuildVersion = ElvoTraApplicationNameAndVersion.ApplicationBuildVersion,
				ApplicationBuildFlags = ElvoTraApplicationNameAndVersion.ApplicationBuildFlags,
				AdditionalInfos = getAdditionalInfos()
			};
			return aboutVM;
		}

		private const string separator ="---------------------------------\n"; 
		/// <summary>
		/// Each section opens and closes with the separator line, and an empty line sits between
		/// sections.
		/// </summary>
		private static string getAdditionalInfos()
		{
			string infos = "";

			infos += $"Memory Info:\n{MemoryInfoSnapshot.LongInfoString}\n";
			infos += separator;

			infos += "\n";
			infos += separator;
			infos += $"Operating System: {VersionHelper.GetWindowsOSVersionString()}\n";
			infos += $"OS Architecture: {RuntimeInformation.OSArchitecture}\n";
			infos += $".NET: {RuntimeInformation.FrameworkDescription}\n";
			infos += separator;

			infos += "\n";
			infos += separator;
			infos += "Application Info:\n";
			// The executable line is added only when the path is a non-null string.
			if (DirectoryHelper.CurrentExecutableNameWithPath is string exeAndPath)
			{
				infos += $"Executable Name: {exeAndPath}\n";
			}
			// Pointer size gives the process bitness: 4 bytes yields "32 bit Application", any
			// other size "64 bit Application".
			infos += $"{(IntPtr.Size == 4 ? 32 : 64)} bit Application\n";
			infos += separator;

			infos += "\n";
			infos += separator;
			infos += getElvoTraThirdPartyLicenseInfos() + "\n";
			infos += separator;

			return infos;
		}

		private static string getAssemblyCopyrightAttribute()
		{
			try
			{
				AssemblyCopyrightAttribute[] copyrightAttributes = (AssemblyCopyrightAttribute[])typeof(ElvoTraAbout).Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), inherit: false);
				if (copyrightAttributes.Length == 1)
				{
					return copyrightAttributes[0].Copyright;
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		private static string getElvoTraThirdPartyLicenseInfos()
		{
			Assembly thisAssembly = Assembly.GetExecutingAssembly();
			string resourceName = "ElvoTra.Base.ElvoTraLicenseInfo.txt";
			using (Stream stream = thisAssembly.GetManifestResourceStream(resourceName))
			{
				// A missing manifest resource yields null, which is turned into an exception
				// naming the resource.
				if (stream == null)
				{
					throw new Exception($"Can't find resource \"{resourceName}\"");
				}

				using (StreamReader reader = new StreamReader(stream))
				{
					return reader.ReadToEnd();
				}
			}
		}
	}
}
