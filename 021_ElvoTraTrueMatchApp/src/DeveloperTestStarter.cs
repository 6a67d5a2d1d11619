/*
 * Runs developer startup actions chosen by DeveloperFlags in a fixed order: ASCII import, spectra
 * import, project load, then image load with optional particle creation. After these come showing
 * the measurement, running a measurement, showing the report and running the microplate command.
 * Every file flag is checked with ThrowIfFileNotExists before it is used, so a missing file throws
 * before anything is loaded for that step.
 */
using ElvoTra.ParticleScout;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Measurement;

namespace ElvoTra.TrueMatchApp
{
    static class DeveloperTestStarter
	{
		public static async void StartDevelopTests(MainVM aMainVM, ParticleScoutMain particleScoutIntegrator, ApplicationNavigator applicationNavigator, DataExchangeWithOtherTrueMatch dataExchangeWithOtherTrueMatch)
		{
			var x = DeveloperFlags.ParticleScout.ImportASCIIFileNameOrNull;
			if (x != null)
			{
				DeveloperFlags.ThrowIfFileNotExists(x);
				particleScoutIntegrator.ImportFromASCII(x);
				applicationNavigator.SwitchToParticleScout();				
			}

			var y = DeveloperFlags.TrueMatch.ImportSpectraFileNameOrNull;
			if (y != null)
			{
				DeveloperFlags.ThrowIfFileNotExists(y);
				// Goes through ImportDataFromExternalProgram, so the spectra file gets the same
				// routing, rights check and mode switch as a file passed from another program.
				dataExchangeWithOtherTrueMatch.ImportDataFromExternalProgram(new() { y });
			}

			var z = DeveloperFlags.ParticleScout.ProjectFileNameOrNull;
			if (z != null)
			{
				DeveloperFlags.ThrowIfFileNotExists(z);
				particleScoutIntegrator.LoadParticleProject(z);
				applicationNavigator.SwitchToParticleScout();
			}

			var w = DeveloperFlags.ParticleScout.ImageFileNameOrNull;
			if (w != null)
			{
				DeveloperFlags.ThrowIfFileNotExists(w);
				particleScoutIntegrator.LoadImagesFromFilesAndAskUser(new() { w });
				applicationNavigator.SwitchToParticleScout();
				// UseResultsCommand runs only after the switch, with the images already loaded.
				if (DeveloperFlags.ParticleScout.CreateParticles)
					particleScoutIntegrator.MainVM.NavigationActionsVM.UseResultsCommand?.Execute(null);
			}			

			if (DeveloperFlags.ParticleScout.ShowMeasurement)
				DialogUnitTester.Run(() => particleScoutIntegrator.MainVM.ParticleManagerActionsVM?.ShowMeasurementCommand?.Execute(null), new[] { ElvoTraDialogResult.OK });
			if (DeveloperFlags.ParticleScout.DoMeasurement)
			{
				var measurement = particleScoutIntegrator.GetMeasurementForDeveloperTests();
				if (measurement != null)
				{
					// The measurement is awaited, so UseResultsCommand and every later step run
					// only after it has finished.
					await measurement.StartMeasurement(SortListStrategy.Sorted);
					particleScoutIntegrator.MainVM.NavigationActionsVM.UseResultsCommand?.Execute(null);
				}
			}

			if (DeveloperFlags.ParticleScout.ShowReport)
				particleScoutIntegrator.MainVM.ParticleManagerActionsVM?.ShowReportCommand?.Execute(null);

			if (DeveloperFlags.ParticleScout.ShowCreateMicroplateItems)
				aMainVM.CreateMicroplateItemsCommand?.Execute(null);
		}	
	}
}
