/*
 * Takes file names from the command line at startup and from a named pipe that other launches of
 * the program write to, then routes them by type to ParticleScout or TrueMatch. The constructor
 * opens the pipe receiver before importing command-line files, and an IOException while opening
 * the pipe becomes TrueMatch52Or53AlreadyRunningException. A pipe message is a set of quoted file
 * names joined into one string by SendFileNameToOtherInstanceOrShowWarning and split again by
 * parseFileNames, and it is handled on the WPF dispatcher. Dispose releases the receiver.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Interop;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm.ImageStitching;
using ElvoTra.Base.Persistence.SpectrumImporter;
using ElvoTra.ParticleScout;
using ElvoTra.TrueMatch;

namespace ElvoTra.TrueMatchApp
{
	class DataExchangeWithOtherTrueMatch : IDisposable
	{
		readonly ApplicationNavigator applicationNavigator;
		readonly ParticleScoutMain particleScoutIntegrator;
		readonly TrueMatchTabbed trueMatchTabbed;
		readonly MainWindow mainWindow;
		readonly NamedPipeStringReceiver namedPipeStringReceiver;

		public DataExchangeWithOtherTrueMatch(ApplicationNavigator aApplicationNavigator, ParticleScoutMain aParticleScoutIntegrator, TrueMatchTabbed aTrueMatchTabbed, MainWindow aMainWindow)
		{
			applicationNavigator = aApplicationNavigator;
			particleScoutIntegrator = aParticleScoutIntegrator;
			trueMatchTabbed = aTrueMatchTabbed;
			mainWindow = aMainWindow;

			namedPipeStringReceiver = createImportDataFromExternalProgramOrThrow();
			importDataFromCommandLine();
		}

		public void ImportDataFromExternalProgram(List<string> aFileNames)
		{
			// Routing is checked in this order: all files end in .bmp (case ignored), then exactly
			// one .witscout project, then exactly one file named like the stitching transformation
			// file, and otherwise any non-empty list is imported as spectra. For example, two
			// .witscout files match none of the first three cases and go to the spectra import,
			// while an empty list does nothing.
			bool isBmpImageFiles = aFileNames.Any() && aFileNames.All(aFileName => aFileName.EndsWithIgnoreCase(".bmp"));
			bool isParticleScoutProject = aFileNames.Count == 1 && aFileNames[0].EndsWithIgnoreCase(".witscout");
			bool isBigImage = aFileNames.Count == 1 && Path.GetFileName(aFileNames[0]) == StitchingImagesToFile.TransformationFileName;

			if (isBmpImageFiles)
			{
				// The switch happens only if the check passes and the load reports success, so a
				// failed load leaves the current mode unchanged.
				if (applicationNavigator.IsSwitchToParticleScoutOk() && particleScoutIntegrator.LoadImagesFromFilesAndAskUser(aFileNames))
					applicationNavigator.SwitchToParticleScout();
			}
			else if (isParticleScoutProject)
			{
				if (applicationNavigator.IsSwitchToParticleScoutOk() && particleScoutIntegrator.LoadParticleProject(aFileNames[0]))
					applicationNavigator.SwitchToParticleScout();
			}
			else if (isBigImage)
			{
				if (applicationNavigator.IsSwitchToParticleScoutOk() && particleScoutIntegrator.ImportBigStitchingAndDelete(aFileNames[0]))
					applicationNavigator.SwitchToParticleScout();
			}
			else if (aFileNames.Any())
			{
				if (applicationNavigator.IsSwitchToTrueMatchOk())
				{
					var spectra = SpectrumImporterHelper.ImportShowExceptions(aFileNames, SpectrumImportKind.ElvoTraASCII);
					// A null result means nothing is shown and the mode stays as it was.
					if (spectra != null)
					{
						trueMatchTabbed.CreateTabForImport(spectra);
						applicationNavigator.SwitchToTrueMatch();
					}
				}
			}
		}

		void importDataFromCommandLine()
		{
			// The first argument is skipped, and a null result means no file names were given.
			var fileNamesFromCommandLine = CommandLineArgsHelper.GetFileNamesFromCommandLine(ignoreFirstArg: true);
			if (fileNamesFromCommandLine != null)
				ImportDataFromExternalProgram(fileNamesFromCommandLine);
		}
		

		NamedPipeStringReceiver createImportDataFromExternalProgramOrThrow()
		{			
			try
			{
				var guid = TrueMatchInfrastructure.TrueMatchAppGUID;
				return new NamedPipeStringReceiver(guid.ToString(), importDataFromExternalProgramAndBringWindowToFrontFromThread);
			}
			catch (IOException e)
			{
				throw new TrueMatch52Or53AlreadyRunningException("Older TrueMatch version already running", e);
			}
		}

		void importDataFromExternalProgramAndBringWindowToFrontFromThread(string aFileNamesSingleString)
		{
			// The pipe callback is posted to the application dispatcher because it touches the
			// window and the view models.
			System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				try
				{
					// While a modal dialog is running, the request is dropped rather than queued.
					if (ComponentDispatcher.IsThreadModal)
						return;
					WindowHelper.BringWindowToFrontAndActivate(mainWindow);
					var fileNames = parseFileNames(aFileNamesSingleString);
					ImportDataFromExternalProgram(fileNames);
				}
				catch (Exception e)
				{
					// Any failure is shown in a dialog instead of escaping the dispatcher
					// callback.
					DialogHelper.ShowException("Error loading Raman Data from external program.", e);
				}
			}));
		}

		static List<string> parseFileNames(string aFileNamesSingleString)
		{
			var fileNames = new List<string>();
			aFileNamesSingleString = aFileNamesSingleString.Trim();
			// Quoted input yields every non-empty name found between a pair of quotes. Text
			// outside quotes and empty "" pairs are ignored, and a name with no closing quote is
			// not added. For example, "a b.txt" "c.txt" gives [a b.txt, c.txt]. Unquoted input
			// becomes a single name, spaces included.
			if (aFileNamesSingleString.StartsWith("\""))
			{
				bool isBetweenQuotes = false;
				string currentFileName = "";
				foreach (var actChar in aFileNamesSingleString)
				{
					if (actChar == '"')
					{
						if (isBetweenQuotes)
						{
							if (currentFileName != "")
							{
								fileNames.Add(currentFileName);
								currentFileName = "";
							}
							isBetweenQuotes = false;
						}
						else
							isBetweenQuotes = true;
					}
					else if (isBetweenQuotes)
					{
						currentFileName += actChar.ToString();
					}
				}
			}
			else
			{
				fileNames.Add(aFileNamesSingleString);
			}
			return fileNames;
		}

		public void Dispose()
		{
			namedPipeStringReceiver.Dispose();
		}

		public static void SendFileNameToOtherInstanceOrShowWarning(List<string> aFileNames)
		{
			// With an empty list, the only action is to tell the user that the program already
			// runs.
			if (aFileNames.Count > 0)			
			{
				// Each name is wrapped in quotes so that parseFileNames on the receiving side can
				// split names that contain spaces.
				var fileNameString = StringHelper.StringListToString(aFileNames.Select(x => "\"" + x + "\"").ToList());
				var guid = TrueMatchInfrastructure.TrueMatchAppGUID;
				if (!NamedPipeStringSender.SendString(guid.ToString(), fileNameString, 3000))
					DialogHelper.ShowWarning("TrueMatch Program too old or starting, please retry. Exiting.", "ElvoTra Warning");
				return;
			}
			else
			{
				DialogHelper.ShowWarning("TrueMatch Program already runs. Exiting.", "ElvoTra Warning");
			}
		}		
	}
}
