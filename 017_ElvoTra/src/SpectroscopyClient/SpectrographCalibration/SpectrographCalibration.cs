/*
 * On construction the controller loads the spectrograph info, the calibration groups and the
 * installed gratings, blocking on the service call. It builds the turret and grating rows, applies
 * saved defaults and fills each row with its current calibration and newest report. The calibrate
 * commands start calibrateGratings, which handles the chosen gratings one after another on a
 * single cancellation token. For each grating it measures, calculates through
 * CreateCalibrationData, saves a report and, for a calibration, writes the current-calibration
 * entry. After a run that stored a calibration, and after a delete or a clipboard import, the
 * service reloads from the store and the rows are refreshed. IsCalibrating blocks the commands and
 * a second run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;
using ElvoTra.SpectroscopyClient;
using ElvoTra.SpectroscopyClient.UHTSEepromSetup;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;
using ElvoTra.SpectroscopyClient.GratingAdjustment;


namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
	/// <summary>
	/// Converts one spectrum peak evaluation result into the detected-peak type of the calibration
	/// contracts.
	/// </summary>
	public delegate ElvoTra.SpectrographService.Contracts.Calibration.DetectedPeakInfo EvaluationResultToDetectedPeakInfoConverter(ElvoTra.SpectrumEvaluation.SpectrumPeakEvaluationResult aResult);

	/// <summary>
	/// Controller of the calibration tab: lists the installed gratings per turret with their
	/// calibration groups, measures the emission lines of the selected group
	/// (CalibrationSpectraCollector), calculates the calibration from the found peaks, saves every
	/// run as a report and, for a calibration (not a verification), stores the result as the
	/// grating's current calibration and lets the service reload it.
	/// </summary>
	public class SpectrographCalibration
	{
		public SpectrographCalibrationVM VM { get; } = new SpectrographCalibrationVM();

		/// <summary>
		/// Raised when the calibration group of any grating changes.
		/// </summary>
		public event Action OnCalibrationGroupChanged;

		private readonly SpectroscopyAccessor accessor;
		private readonly ISpectrographCalibration calibrationProxy;
		private readonly SpectrographInfoBase spectrographInfo;
		private readonly string ccdIdentifier;
		/// <summary>
		/// Set only while a run is in progress and cleared in its finally block; because of the
		/// null-conditional calls, Cancel outside a run does nothing.
		/// </summary>
		private CancellationTokenSource cancelSource;

		public SpectrographCalibration(SpectroscopyAccessor aAccessor, double? aLaserWavelength)
		{
			accessor = aAccessor;
			calibrationProxy = aAccessor.Spectrograph.CalibrationProxy;
			// Spectrograph geometry for this type, used by the calculation, the measurement and
			// the current-calibration lookup.
			spectrographInfo = SpectrographInfoBase.LoadSpectrographInfoFromCSVOrThrow(aAccessor.Spectrograph.TypeDescription.SpectrographType);
			ccdIdentifier = aAccessor.CCDClient.SensorInfo.CameraIdentifier;
			VM.LaserWavelength.Value = aLaserWavelength;
			VM.LastSpectrumVM = new LastSpectrumVM();

			// If the loader returns null, an empty set is used instead; every grating then has no
			// groups and is skipped by calibrateGratings.
			var groups = CalibrationGroupLoader.LoadCalibrationGroupsFromCSVFilesOrNullShowWarning() ?? Enumerable.Empty<CalibrationGroup>();
			// Blocks the constructing thread until the service returns the installed gratings.
			var gratings = calibrationProxy.GetInstalledGratings().GetAwaiter().GetResult();
			VM.Turrets = CreateTurretVMs(gratings, groups, aAccessor.Spectrograph.TypeDescription.SpectrographType, aAccessor.Spectrograph.SpectrographIdentifier, ccdIdentifier);
			DefaultSettingsLoaderSaver.LoadAndUpdateVM(VM);

			foreach (var gratingVM in allGratingVMs())
			{
				// Each row's group change updates the laser wavelength visibility and forwards the
				// change through OnCalibrationGroupChanged.
				gratingVM.CalibrationGroup.OnParameterChanged += () =>
				{
					updateShowLaserWavelength();
					OnCalibrationGroupChanged?.Invoke();
				};
			}
			// Initial value for the groups preselected when the rows were built.
			updateShowLaserWavelength();

			// Run while IsCalibrating is set, these are disabled, and calibrateGratings checks the
			// flag again itself.
			VM.CalibrateAllCommand = new ActionCommand<TurretVM>(aTurret => calibrateGratings(aTurret.Gratings), _ => !VM.IsCalibrating);
			VM.CalibrateGratingCommand = new ActionCommand<GratingAndGroupVM>(aGrating => calibrateGratings(new[] { aGrating }), _ => !VM.IsCalibrating);
			VM.CancelCommand = new ActionCommand(() => cancelSource?.Cancel(), () => VM.IsCalibrating);
			VM.DeleteCalibrationCommand = new ActionCommand<GratingAndGroupVM>(aGrating => deleteCalibration(aGrating), _ => !VM.IsCalibrating);
			VM.ShowCalibrationManagerCommand = new ActionCommand<GratingAndGroupVM>(aGrating => Report.ReportSelector.LoadEntriesAndShowList(aGrating.IdentifierConfig));
			VM.ShowNewestReportsCommand = new ActionCommand(() => Report.ReportSelector.ShowReports(allIdentifiers()));
			VM.ExportReportsCommand = new ActionCommand(() => CalibrationDataExporter.ExportReportsOfGratings(allIdentifiers()));
			VM.DeleteReportsCommand = new ActionCommand(() => CalibrationDataDeleter.DeleteReportsOlder90DaysKeepNewestAskUser(allIdentifiers()));
			VM.ImportFromClipboardCommand = new ActionCommand(() => importFromClipboard(), () => !VM.IsCalibrating);

			// Rows show their stored state before the group selection is enabled.
			loadCurrentCalibrationsAndUpdateInfoOnGratingVMs();
			VM.IsCalibrationGroupEnabled = true;
		}

		/// <summary>
		/// One TurretVM per turret; each grating offers the calibration groups of this spectrograph
		/// type with its grooves per mm and preselects the first of them.
		/// </summary>
		internal static List<TurretVM> CreateTurretVMs(IEnumerable<Grating> aGratings, IEnumerable<CalibrationGroup> aGroups, string aSpectrographType, string aSpectrographIdentifier, string aCCDIdentifier)
		{
			// Example: gratings on turrets 2, 1 and 1 give "Turret 1" with its two gratings
			// ordered by GratingNumberBased1, followed by "Turret 2".
			return aGratings.GroupBy(x => x.TurretNumber).OrderBy(x => x.Key).Select(turret => new TurretVM
			{
				Caption = "Turret " + (int)turret.Key,
				Gratings = turret.OrderBy(x => x.GratingNumberBased1).Select(grating =>
				{
					// Groups must match the spectrograph type and have exactly the same grooves
					// per mm; with no match the list is empty and the preselection is null.
					var groups = aGroups.Where(x => x.SpectrographType == aSpectrographType && x.GratingGrooves.Value == grating.GroovesPerMM.Value).ToList();
					return new GratingAndGroupVM(grating, groups, groups.FirstOrDefault(), CalibrationIdentifierConfig.Create(grating, aSpectrographIdentifier, aCCDIdentifier));
				}).ToList()
			}).ToList();
		}

		/// <summary>
		/// Asks before a running calibration is cancelled; false keeps the dialog (or tab) open.
		/// The chosen groups and VerifyOnly are saved as defaults.
		/// </summary>
		public bool TryCloseShowDialog()
		{
			if (VM.IsCalibrating)
			{
				// Cancel only signals the token; the run winds down later in its own catch and
				// finally, after this method has already returned true.
				if (DialogHelper.ShowOKCancel("A calibration is running.\nCancel it?", "ElvoTra Question").IsNoOrCancel())
					return false;
				cancelSource?.Cancel();
			}
			// Defaults are saved on every accepted close, whether or not a run was in progress.
			DefaultSettingsLoaderSaver.Save(VM);
			return true;
		}

		/// <summary>
		/// Reads the current calibrations of this spectrograph and camera into the grating rows
		/// (result and date) and shows the newest report of each grating.
		/// </summary>
		public void loadCurrentCalibrationsAndUpdateInfoOnGratingVMs()
		{
			var current = CurrentCalibrationConfigLoaderSaver.GetGratingCalibrationsFromCurrentCalibrationFile(accessor.Spectrograph.SpectrographIdentifier, ccdIdentifier, spectrographInfo);
			var allEntries = CalibrationDataLoaderSaver.LoadAllEntries().Entries;
			foreach (var gratingVM in allGratingVMs())
			{
				// Current calibrations are keyed by grating number; with no entry the row's result
				// and date are cleared, so a deleted calibration disappears from the row.
				if (current.TryGetValue(gratingVM.Grating.GratingNumber, out var entry))
				{
					gratingVM.LastCalibrationResult = CalibrationConfigConverter.ConfigToResult(entry.CalibrationResult);
					gratingVM.SetCalibrationDate(entry.DateTime.DateTime);
				}
				else
				{
					gratingVM.LastCalibrationResult = null;
					gratingVM.SetCalibrationDate(null);
				}

				// The report list is read once before the loop. A newest entry whose file is
				// missing leaves the row without a report.
				var newest = CalibrationDataExporter.GetNewestEntriesForGrating(CalibrationDataLoaderSaver.GetConfigsWithIdentifier(gratingVM.IdentifierConfig, allEntries)).FirstOrDefault();
				var newestConfig = newest == null ? null : CalibrationDataLoaderSaver.LoadCalibrationIfFileExists(newest.FileNameHash);
				gratingVM.SmallGratingReportVM = newestConfig == null ? null : SmallGratingReport.CreateFromConfig(newestConfig);
			}
		}

		/// <summary>
		/// Builds the report of one run from its evaluated spectra. The calibration is calculated
		/// only when every spectrum was evaluated; a failing calculation is kept as the report's
		/// error. A verification keeps only the deviations of the current calibration.
		/// </summary>
		internal static CalibrationDataConfig CreateCalibrationData(CalibrationType aType, CalibrationIdentifierConfig aIdentifier, CalibrationRelevantParametersBase aRelevantParameters,
		                                                            SpectrographCalibration_Result aLastCalibrationResultOrNull, Grating aGrating, CCDPixelsInfos aCCDPixels, double aPixelSizeXMicrons, string aCCDModelName,
		                                                            SpectrographInfoBase aSpectrographInfo, List<CalibrationSpectrumBase> aSpectra)
		{
			var config = new CalibrationDataConfig(aIdentifier, aCCDModelName, aSpectrographInfo.SpectrometerType, aSpectrographInfo.DisplayName, aGrating.DisplayName,
			                                       SpecialCalibrationDataConverter.SpecialDataConfig_From_CalibrationRelevantParameters(aRelevantParameters));
			config.Type = aType;
			config.CCDNumPixelsX = aCCDPixels.NumberOfXPixels;
			config.CCDPixelSizeXMicrons = aPixelSizeXMicrons;
			// This local timestamp is also used later as the date of the current-calibration
			// entry.
			config.DateTimeConfig.DateTime = DateTime.Now;

			IEnumerable<EvaluatedPeakDeviation> deviationsBefore = new List<EvaluatedPeakDeviation>();
			IEnumerable<EvaluatedPeakDeviation> deviationsAfter = new List<EvaluatedPeakDeviation>();
			// If any spectrum failed, no calculation runs: both deviation lists stay empty and no
			// result is set, so the caller stores nothing as current.
			if (aSpectra.All(x => x.ExceptionOnFailureOrNull == null))
			{
				try
				{
					var calculated = Spectrograph_Calibration_Calculator.GetCalibrationAndPeakDeviations(aRelevantParameters, aLastCalibrationResultOrNull, aGrating, aCCDPixels, aSpectrographInfo, aSpectra);
					deviationsBefore = calculated.DeviationsWithPreviousCalibration;
					// A verification keeps only the deviations against the previous calibration
					// and never sets a result.
					if (aType == CalibrationType.Calibration)
					{
						deviationsAfter = calculated.DeviationsWithNewCalibration;
						config.CalibrationResult = CalibrationConfigConverter.ResultToConfig(calculated.NewCalibrationResult, aRelevantParameters);
					}
				}
				catch (Exception e)
				{
					Logger.Instance.Log("Calibration calculation failed: " + e, LogLevel.Error);
					// A failed calculation is logged and its message kept in the report, which is
					// still saved together with its spectra.
					config.CalibrationCalculationError = e.Message;
				}
			}
			// Spectra are written in every case; the deviation lists are empty when no calculation
			// ran.
			config.Spectra = CalibrationSpectrumConverter.EvaluatedCalibrationSpectra_To_CalibrationSpectrumConfigs(aSpectra, deviationsBefore, deviationsAfter).ToList();
			return config;
		}

		private IEnumerable<GratingAndGroupVM> allGratingVMs()
		{
			// Materialized, so callers get a snapshot of the rows.
			return VM.Turrets.SelectMany(x => x.Gratings).ToList();
		}

		private List<CalibrationIdentifierConfig> allIdentifiers()
		{
			return allGratingVMs().Select(x => x.IdentifierConfig).ToList();
		}

		private void updateShowLaserWavelength()
		{
			// A fixed-Raman line needs the laser wavelength, which calibrateGrating uses to
			// convert the group.
			VM.ShowLaserWavelength = allGratingVMs().Any(x => x.CalibrationGroup.Value != null && x.CalibrationGroup.Value.LineInfos.Any(line => line is EmissionLineInfoFixedRaman));
		}

		private async void calibrateGratings(IEnumerable<GratingAndGroupVM> aGratingVMs)
		{
			// Rows without a group are dropped; if none remain, or a run is in progress, nothing
			// changes.
			var gratingVMs = aGratingVMs.Where(x => x.CalibrationGroup.Value != null).ToList();
			if (VM.IsCalibrating || !gratingVMs.Any())
				return;

			var type = VM.VerifyOnly ? CalibrationType.Verification : CalibrationType.Calibration;
			cancelSource = new CancellationTokenSource();
			var ct = cancelSource.Token;
			VM.IsCalibrating = true;
			VM.IsCalibrationGroupEnabled = false;
			// Every selected row shows InQueue before the first measurement begins.
			gratingVMs.ForEach(x => x.SmallGratingReportVM = SmallGratingReport.CreateInQueue());
			bool storedCalibration = false;
			try
			{
				// The background is fetched once per run and shared by every grating in it.
				var background = await accessor.CCDClient.GetBackgroundSpectrum_WhenCCDisInGaAs_OrNull(ct);
				foreach (var gratingVM in gratingVMs)
				{
					// Cancellation is checked between gratings as well as inside the measurement.
					ct.ThrowIfCancellationRequested();
					gratingVM.SmallGratingReportVM = SmallGratingReport.CreateCalibrating(type.ToString());
					try
					{
						var config = await calibrateGrating(gratingVM, type, background, ct);
						// Set once any grating stores a calibration; a single success is enough to
						// trigger the reload after the run.
						storedCalibration |= type == CalibrationType.Calibration && config.CalibrationResult != null;
						gratingVM.SmallGratingReportVM = SmallGratingReport.CreateFromConfig(config);
					}
					catch (Exception e) when (!(e is OperationCanceledException))
					{
						Logger.Instance.Log(type + " of " + gratingVM.GratingName + " failed: " + e, LogLevel.Error);
						gratingVM.SmallGratingReportVM = SmallGratingReport.CreateError(e.Message);
					}
				}
			}
			catch (OperationCanceledException)
			{
				// Example: three gratings with a cancel during the second. The first keeps its
				// report, while the second (Calibrating) and the third (InQueue) show "Cancelled".
				foreach (var gratingVM in gratingVMs.Where(x => x.SmallGratingReportVM?.Status == CalibrationDataStatus.InQueue || x.SmallGratingReportVM?.Status == CalibrationDataStatus.Calibrating))
					gratingVM.SmallGratingReportVM = SmallGratingReport.CreateError("Cancelled");
			}
			catch (Exception e)
			{
				DialogHelper.ShowError(e.Message);
			}
			finally
			{
				// The run state is reset before the reload, which also happens after a cancel if
				// an earlier grating had already stored a calibration.
				VM.IsCalibrating = false;
				VM.IsCalibrationGroupEnabled = true;
				cancelSource = null;
			}

			if (storedCalibration)
				await reloadCalibrationsInServiceAndUpdateVMs();
		}

		private async Task<CalibrationDataConfig> calibrateGrating(GratingAndGroupVM aGratingVM, CalibrationType aType, float[] aBackgroundOrNull, CancellationToken ct)
		{
			var group = aGratingVM.CalibrationGroup.Value;
			// Raman-shift lines are converted to wavelengths using the laser wavelength from the
			// VM.
			if (group.LineInfos.Any(x => x is EmissionLineInfoFixedRaman))
				group = RamanShiftConverter.Convert(group, VM.LaserWavelength.Value);

			var sensorInfo = accessor.CCDClient.SensorInfo;
			var relevantParameters = await calibrationProxy.GetCalibrationRelevantParameters(aGratingVM.Grating);
			// Progress callbacks update the row's status text and the last-spectrum plot while the
			// measurement runs.
			var spectra = (await CalibrationSpectraCollector.MeasureAndEvaluate(aGratingVM.Grating, group, spectrographInfo, accessor.CCDClient, aBackgroundOrNull, calibrationProxy,
			                                                                   progress => showProgress(aGratingVM, progress), ct)).ToList();

			var config = CreateCalibrationData(aType, aGratingVM.IdentifierConfig, relevantParameters, aGratingVM.LastCalibrationResult, aGratingVM.Grating,
			                                   new CCDPixelsInfos(sensorInfo.PixelsX, sensorInfo.PixelsY, sensorInfo.PixelSizeX_um, sensorInfo.PixelSizeY_um), sensorInfo.PixelSizeX_um,
			                                   sensorInfo.CameraHeadModel, spectrographInfo, spectra);
			// A report is saved for every run, including verifications and failed calculations,
			// before any current entry is written.
			CalibrationDataLoaderSaver.AddCalibrationAndSave(config);
			if (aType == CalibrationType.Calibration && config.CalibrationResult != null)
				storeAsCurrentCalibration(aGratingVM.IdentifierConfig, config.CalibrationResult, config.DateTimeConfig.DateTime);
			return config;
		}

		private void showProgress(GratingAndGroupVM aGratingVM, CalibrationProgress aProgress)
		{
			if (aGratingVM.SmallGratingReportVM != null)
				aGratingVM.SmallGratingReportVM.StatusString = "Spectrum " + aProgress.CurrentSpectrumIndex + " of " + aProgress.TotalNumSpectra;
			// Progress reports without a spectrum only update the text.
			if (aProgress.CalibrationSpectrum != null)
			{
				VM.LastSpectrumVM.RamanData.Spectrum = new SpectrumWithCaption(aProgress.CalibrationSpectrum.CCDSpectrum.CCDCounts.ToArray(), aProgress.CalibrationSpectrum.CCDSpectrum.Wavelengths.ToArray());
				VM.LastSpectrumVM.SetIntegrationTime(aProgress.CalibrationSpectrum.IntegrationTime);
			}
		}

		private static void storeAsCurrentCalibration(CalibrationIdentifierConfig aIdentifier, CalibrationResultConfigBase aResult, DateTime aDateTime)
		{
			// The entry goes through AddOrReplaceEntryAndSave with the grating's identifier.
			var entry = new CurrentCalibrationEntryConfig { Identifier = aIdentifier, CalibrationResult = aResult };
			entry.DateTime.DateTime = aDateTime;
			CurrentCalibrationConfigLoaderSaver.AddOrReplaceEntryAndSave(entry);
		}

		private async Task reloadCalibrationsInServiceAndUpdateVMs()
		{
			try
			{
				await calibrationProxy.UpdateGratingCalibrationsFromCalibrationStore();
			}
			catch (Exception e)
			{
				// A service failure is shown, but the rows are still refreshed from the stored
				// file, which has already changed.
				DialogHelper.ShowError("Updating the calibrations of the spectrograph failed:\n" + e.Message);
			}
			loadCurrentCalibrationsAndUpdateInfoOnGratingVMs();
		}

		private async void deleteCalibration(GratingAndGroupVM aGratingVM)
		{
			if (DialogHelper.ShowOKCancel("Delete the current calibration of " + aGratingVM.GratingName + "?", "ElvoTra Question").IsNoOrCancel())
				return;
			// Only the current-calibration entry is removed; saved reports are left in place.
			CurrentCalibrationConfigLoaderSaver.RemoveEntryAndSave(aGratingVM.IdentifierConfig);
			await reloadCalibrationsInServiceAndUpdateVMs();
		}

		/// <summary>
		/// Takes the calibrations of a pasted export table as the current calibrations of the
		/// gratings with the same number (and grooves per mm, where the table gives them).
		/// </summary>
		private async void importFromClipboard()
		{
			CalibrationClipboardParser.Result parsed;
			try
			{
				// Text that cannot be parsed shows the error and stops the import.
				parsed = CalibrationClipboardParser.Parse(System.Windows.Clipboard.GetText());
			}
			catch (Exception e)
			{
				DialogHelper.ShowError(e.Message);
				return;
			}

			// A row matches when the 0-based table index plus 1 equals GratingNumberBased1 and, if
			// the table gives grooves, the truncated grooves per mm are equal; for example, index
			// 0 with 1200 matches grating 1 with 1200 grooves. Rows without a config are ignored.
			var toStore = parsed.GratingInfos.Where(x => x.Config != null)
				.Select(info => (info.Config, GratingVM: allGratingVMs().FirstOrDefault(vm => vm.Grating.GratingNumberBased1 == info.GratingIndex0Based + 1 && (info.GroovesPerMM == null || (int)vm.Grating.GroovesPerMM.Value == info.GroovesPerMM))))
				.Where(x => x.GratingVM != null).ToList();
			if (!toStore.Any())
			{
				DialogHelper.ShowInformation("No calibration in the clipboard matches a grating of this spectrograph");
				return;
			}
			if (DialogHelper.ShowOKCancel("Import the calibrations of " + parsed.Header.SpectrographName + " (" + parsed.Header.SerialNumber + ") for " + string.Join(", ", toStore.Select(x => x.GratingVM.GratingName)) + "?", "ElvoTra Question").IsNoOrCancel())
				return;

			foreach (var item in toStore)
				storeAsCurrentCalibration(item.GratingVM.IdentifierConfig, item.Config, DateTime.Now);
			await reloadCalibrationsInServiceAndUpdateVMs();
		}
	}
}
