/*
 * Coordinates one particle-analysis project and the views that work on it: finding particles, the
 * particle list, spectrum measurement, spectrum matching and the report. The mainViewManager
 * switches between these views. Images arrive from files, from stitched panoramas or from imports.
 * newImagesAskUser then asks the user whether they start a new project, replace the main image or
 * add particles, and each image of a batch is analysed in turn in the find-particles view. The
 * "use results" and "back" commands commit or discard the current view's output, and
 * navigateToDefault then picks the next view from what the project holds. Measurement is only
 * possible after ConnectToElvoTraControl has found every COM component it requires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Xaml;
using OpenCvSharp;
using ElvoTra.Base;
using ElvoTra.Base.UserManagement;
using ElvoTra.COM.Positioner;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Experimental;
using ElvoTra.ParticleScout.FindParticles;
using ElvoTra.ParticleScout.Import;
using ElvoTra.ParticleScout.ImportExport.Export;
using ElvoTra.ParticleScout.Measurement;
using ElvoTra.ParticleScout.ParticleManager;
using ElvoTra.ParticleScout.Persistence;
using ElvoTra.ParticleScout.Report;
using ElvoTra.TrueMatch;
using ElvoTra.ParticleScout.TrueMatch;
using ElvoTra.ParticleScout.ElvoTraControl;
using ElvoTra.ParticleScout.ZeissImportExport;
using IAppEnableDisable = ElvoTra.Base.IAppEnableDisable;
using Particle = ElvoTra.ParticleScout.Data.Particle;
using LogLevel = ElvoTra.Base.LogLevel;


namespace ElvoTra.ParticleScout
{
	/// <summary>
	/// Dispose saves the configuration and releases the COM models creator and the project data, so
	/// the lifetime of this object spans the whole session.
	/// </summary>
	public class ParticleScoutMain : IDisposable
	{
		private readonly ConfigurationManager configManager;
		public ParticleScoutMainVM MainVM { get; }
		private readonly MainViewManager mainViewManager;
		private readonly ProjectLoadSave projectLoadSave = new ProjectLoadSave();
		private readonly IAppEnableDisable applicationEnableDisable;
		/// <summary>
		/// When false, the particle manager is built in its restricted mode (the flag is passed
		/// negated), and every save first asks for the demo-mode confirmation.
		/// </summary>
		private readonly bool isParticleScoutLicensed;

		/// <summary>
		/// Stays null until ConnectToElvoTraControl finds a cross table and all required
		/// components, so every use here checks for null first.
		/// </summary>
		private MeasurementModel measurementOrNull;
		public MeasurementModel GetMeasurementForDeveloperTests()
		{
			return measurementOrNull;
		}

		public ISamplePositioner SamplePositionerOrNull { get; private set; }
		private ModelsCreator elvotraControlModelsCreatorOrNull;
		/// <summary>
		/// Makes ConnectToElvoTraControl run once; later calls return at once, even when the first
		/// attempt produced no models.
		/// </summary>
		private bool haveTriedToGetComClient;
		private readonly ParticleManagerIntegrator particleManagerIntegrator;
		private readonly Export export;
		private readonly FindParticlesIntegrator findParticlesIntegrator;
		private readonly ImageWithCoordinatesLoader imageWithCoordinatesLoader = new ImageWithCoordinatesLoader();
		private readonly SaveLoadSettings saveLoadSettings = new SaveLoadSettings();
		private readonly TrueMatchModel trueMatch;
		private readonly ReportIntegrator reportIntegrator;
		/// <summary>
		/// Batch images that the project does not own. They are disposed when find-particles raises
		/// OnNavigatedAway or when a new batch replaces them, and the field is then set to null.
		/// </summary>
		private List<RgbImageWithCoordinates> imagesToDispose = new List<RgbImageWithCoordinates>();
		/// <summary>
		/// Exclusion mask that arrived with an add-to-current batch; it is disposed together with
		/// imagesToDispose.
		/// </summary>
		private ImageMask exclusionMaskToDispose;
		private readonly ProjectDataAndLogic projectDataAndLogic;
		private readonly MeasurementPointFinder measurementPointFinder;
		/// <summary>
		/// Number of images of the current batch whose particles were committed. Reset to 0 when
		/// the batch ends or a new one starts; canNavigateBack reads it.
		/// </summary>
		private int imagesAnalysed;
		/// <summary>
		/// Queue of the batch images after the first one; useResults takes them from the front, one
		/// per committed image.
		/// </summary>
		private List<RgbImageWithCoordinates> imagesRemainingToAnalyse = new List<RgbImageWithCoordinates>();
		private readonly ImportExportWithFileNameSelector zeissImportExport = new ImportExportWithFileNameSelector();
		/// <summary>
		/// Last number used in a generated particle name. After loading 5 particles, the next
		/// particles found are named from "6" upward unless the list is overwritten.
		/// </summary>
		private int particleNameStartNumber;
		/// <summary>
		/// saveParticleProject returns nothing, so both save commands read its outcome from this
		/// flag.
		/// </summary>
		private bool lastSaveSucceeded;


		/// <summary>
		/// The order matters here: the configuration is read first because each sub-component takes
		/// its own section of it. The particle manager must exist before export and mainViewManager
		/// use it, and MainVM only exists once mainViewManager has been built.
		/// </summary>
		public ParticleScoutMain(IAppEnableDisable aApplicationEnableDisable, TrueMatchInfrastructure aTrueMatchInfrastructure, bool aIsParticleScoutLicensed)
		{
			applicationEnableDisable = aApplicationEnableDisable;
			isParticleScoutLicensed = aIsParticleScoutLicensed;
			projectDataAndLogic = new ProjectDataAndLogic(isParticleScoutLicensed);
			configManager = new ConfigurationManager();

			ParticleScoutConfiguration config = configManager.CurrentConfig;

			findParticlesIntegrator = new FindParticlesIntegrator(config.FindParticlesConfiguration, config.FindParticlesQuickFilterConfiguration);

			particleManagerIntegrator = new ParticleManagerIntegrator(!isParticleScoutLicensed, projectDataAndLogic, config.ParticleListQuickFilterConfiguration);

			export = new Export(particleManagerIntegrator);

			trueMatch = new TrueMatchModel(aTrueMatchInfrastructure, config.TrueMatchConfiguration);

			reportIntegrator = new ReportIntegrator(config.ReportConfiguration);

			mainViewManager = new MainViewManager(particleManagerIntegrator, findParticlesIntegrator, trueMatch, reportIntegrator);

			MainVM = mainViewManager.MainVM;
			// Developer-only command; it can execute only when DeveloperFlags.IsDevelop() is true,
			// and it is never invoked during construction, so creating measurementPointFinder last
			// is enough.
			MainVM.ShowMeasurementPointFinderCommandDEVELOP = new ActionCommand(showMeasurementPointFinder, () => DeveloperFlags.IsDevelop());

			initializeMainVM(config);
			// The application starts with no view shown, until an image or a project is loaded.
			mainViewManager.NavigateTo(NavigationTarget.Nothing);

			registerDisposeAfterFindParticles();

			measurementPointFinder = new MeasurementPointFinder(particleManagerIntegrator.GetSelectionChanger());
		}

		public void ConnectToElvoTraControl()
		{
			if (haveTriedToGetComClient) return;

			haveTriedToGetComClient = true;

			// Kept in a field so that Dispose can release the COM models later.
			elvotraControlModelsCreatorOrNull = new ModelsCreator();

			ElvoTraControlModels models = elvotraControlModelsCreatorOrNull.GetElvoTraControlInterfaces();
			// After the models: the dummies exist only once GetElvoTraControlInterfaces has made them.
			createElvoTraControlDummyIfWanted(elvotraControlModelsCreatorOrNull);
			// Null models mean no COM connection; measurement then stays unavailable and the
			// Measurement command is never assigned.
			if (models != null)
			{
				MoveToPosition moveToPositionOrNull = null;
				GlobalPositionXYMover globalPositionerOrNull = null;
				SamplePositionerWithOffsetAndHysteresisCorrection hysteresisCompensatedSamplePositionerOrNull = null;

				// Builds the positioning chain. The raw sample positioner is wrapped with offset
				// and hysteresis correction, then combined with the scan table and Z stepper into
				// a global XY mover. That mover is wrapped in a MoveToPosition, which is shared
				// through the static ParticleDetailVM.MoveToPosition and with the particle
				// manager.
				if (models.IsCrossTableAvailable)
				{
					SamplePositionerOrNull = models.SamplePositionerOrNull;
					hysteresisCompensatedSamplePositionerOrNull = new SamplePositionerWithOffsetAndHysteresisCorrection(models.SamplePositionerOrNull);
					globalPositionerOrNull = new GlobalPositionXYMover(hysteresisCompensatedSamplePositionerOrNull, models.ScanTableOrNull, models.ZStepperOrNull);
					moveToPositionOrNull = new MoveToPosition(globalPositionerOrNull);
					ParticleDetailVM.MoveToPosition = moveToPositionOrNull;
					particleManagerIntegrator.SetMoveTo(moveToPositionOrNull);
				}

				// The component view models are created even without a cross table, in which case
				// the hysteresis-corrected positioner passed in is null.
				ComponentsVM models2 = ComponentsVMCreator.CreateVM(models, hysteresisCompensatedSamplePositionerOrNull, configManager.CurrentConfig.MeasurementConfiguration.ElvoTraControlConfiguration);

				// A measurement model needs the global positioner and all four devices; if any one
				// is missing, only a warning is logged and measurementOrNull stays null.
				if (globalPositionerOrNull != null && models.AutofocusOrNull != null && models.SingleSpectrumSequencerOrNull != null && models.ZStepperOrNull != null && models.ManualTrueSurfaceOrNull != null)
				{
					Logger.LogWithCall("Create Measurement Model");

					var controlComponents = new SyvoLiaComponentsVM(models2.TriggerSingleAutofocusVM, models2.AutofocusSettingsVM, models2.SingleSpectrumSettingsVM, models2.SamplePositionerSettingsVM);
					var dependencies = new SpectrumMeasurementDependencies(globalPositionerOrNull,
															models.AutofocusOrNull, models.ZStepperOrNull,
															models.SingleSpectrumSequencerOrNull,
															models.SetMicroscopeState,
															models.LaserControl,
															models.ManualTrueSurfaceOrNull);

					measurementOrNull = new MeasurementModel(dependencies, models.ScanTableOrNull, models.ActiveSequencer, applicationEnableDisable, configManager.CurrentConfig.MeasurementConfiguration, controlComponents, moveToPositionOrNull);
					// Measurement changes mark the project as unsaved, the same way particle
					// changes do.
					measurementOrNull.OnProjectChanged += measurementOrNull_OnProjectChanged;
					mainViewManager.SetMeasurementVM(measurementOrNull.GetVM());
					// The Measurement command exists only when this branch has run, so it is only
					// enabled after a successful hardware connection.
					MainVM.ParticleManagerActionsVM.ShowMeasurementCommand = new ActionCommand(() => navigateToMeasurement(), () => canNavigateToMeasurement());
					MainVM.MeasurementVMOrNull = measurementOrNull.GetVM();
				}
				else
				{
					Logger.LogWithCall("Can not create Measurement Model: COM is available, but not all required COM Components", LogLevel.Warning);
				}
			}
		}

		private void measurementOrNull_OnProjectChanged()
		{
			MainVM.ProjectFileInfoVM.ProjectHasChanged();
		}

		/// <summary>
		/// Opens the dummy device window only when the creator produced dummies and the developer
		/// flag asks for it, centred at a fixed 300 by 800 size.
		/// </summary>
		private static void createElvoTraControlDummyIfWanted(ModelsCreator aElvoTraControlModelsCreator)
		{
			if (aElvoTraControlModelsCreator.HasDummies() && DeveloperFlags.ParticleScout.ShowElvoTraControlDummyView)
			{
				WindowCreator.ShowWindowInScreenCenter(aElvoTraControlModelsCreator.GetDummiesView(), "ElvoTraControl Dummy", 300, 800);
			}
		}

		/// <summary>
		/// Releases the batch images and the mask once find-particles is left. Setting the fields
		/// to null makes a later event or batch skip them instead of disposing them twice.
		/// </summary>
		private void registerDisposeAfterFindParticles()
		{
			findParticlesIntegrator.OnNavigatedAway += () =>
			{
				imagesToDispose?.ForEach(x => x.Dispose());
				imagesToDispose = null;
				exclusionMaskToDispose?.Dispose();
				exclusionMaskToDispose = null;
			};
		}

		/// <summary>
		/// Copies the stored display options into the view model and subscribes to four of its
		/// parameters. Any change then writes the whole view model back into the configuration.
		/// </summary>
		private void initializeMainVM(ParticleScoutConfiguration aCurrentConfig)
		{
			DisplayOptionsConfig displayOptionsConfig = aCurrentConfig.DisplayOptionsConfig;
			DisplayOptionsVM displayOptionsVM = MainVM.DisplayOptions;
			displayOptionsConfigToVM(displayOptionsConfig, displayOptionsVM);
			displayOptionsVM.UseSubBG.OnParameterChanged += () => displayOptionsVMToConfig(aCurrentConfig.DisplayOptionsConfig);
			displayOptionsVM.UseXAxis.OnParameterChanged += () => displayOptionsVMToConfig(aCurrentConfig.DisplayOptionsConfig);
			displayOptionsVM.ShapeSize.OnParameterChanged += () => displayOptionsVMToConfig(aCurrentConfig.DisplayOptionsConfig);
			displayOptionsVM.XRange.OnParameterChanged += () => displayOptionsVMToConfig(aCurrentConfig.DisplayOptionsConfig);
			// Runs once at start as well, so SpectrumPreProcessingForDisplay receives the view
			// model before any parameter changes.
			displayOptionsVMToConfig(aCurrentConfig.DisplayOptionsConfig);

			MainVM.FindParticlesVM = findParticlesIntegrator.VM;
			MainVM.TrueMatchVM = trueMatch.VM;
			MainVM.ExportVM = export.VM;
			// Whether Back and Use Results can execute depends on the current view; see
			// canNavigateBack and canUseResults.
			MainVM.NavigationActionsVM.BackCommand = new ActionCommand(() => checkDismissAndNavigateBack(), () => canNavigateBack());
			MainVM.NavigationActionsVM.UseResultsCommand = new ActionCommand(() => useResults(), () => canUseResults());
			MainVM.ParticleManagerActionsVM = particleManagerIntegrator.VM.ParticleManagerActionsVM;
			MainVM.ParticleManagerActionsVM.ShowFindParticlesCommand = new ActionCommand(() => navigateToFindParticles(), () => canNavigateToFindParticles());
			// Apart from the view check, this command is also limited to users with the TrueMatch
			// right.
			MainVM.ParticleManagerActionsVM.ShowTrueMatchCommand = new ActionCommand(() => navigateToTrueMatch(), () => canNavigateToTrueMatch(), UserRight.TrueMatch);
			MainVM.ParticleManagerActionsVM.ShowReportCommand = new ActionCommand(() => navigateToReport(), () => canNavigateToReport());
			MainVM.ExportZeissCommand = new ActionCommand(() => exportZeiss(), () => ProjectHasData());
			MainVM.SaveImageToFileCommand = new ActionCommand(() => saveImageToFile(), () => ProjectHasImage());
			MainVM.SaveImageToWIPFileCommand = new ActionCommand(() => saveImageToWipFile(), () => ProjectHasImage());
			MainVM.LoadMaskFromFileCommand = new ActionCommand(() => loadMaskFromFile(), () => ProjectHasImage());
			// Enabled only while the project has data and unsaved changes; Ctrl+S also triggers
			// it.
			MainVM.SaveParticleProjectCommand = new ActionCommand(() => saveParticleProjectOrSaveAs(), () => ProjectHasData() && MainVM.ProjectFileInfoVM.ProjectChanged) { Gesture = new KeyGesture(Key.S, ModifierKeys.Control) };
			MainVM.SaveParticleProjectAsCommand = new ActionCommand(() => saveParticleProjectAs(), () => ProjectHasData());

			// Only changes to properties, flags or the list itself mark the project as changed;
			// other particle events leave the saved state as it is.
			projectDataAndLogic.OnParticlesChanged += s =>
			{
				if (s.PropertiesChanged || s.FlagChanged || s.ListChanged)
				{
					MainVM.ProjectFileInfoVM.ProjectHasChanged();
				}
			};
		}

		/// <summary>
		/// Three options are set through Value, while the X range goes through SetRangeSilent with
		/// the stored min and max.
		/// </summary>
		private static void displayOptionsConfigToVM(DisplayOptionsConfig aDispConf, DisplayOptionsVM aDispVM)
		{
			aDispVM.UseSubBG.Value = aDispConf.UseSubBG;
			aDispVM.ShapeSize.Value = aDispConf.BackgroundSubtractionSize;
			aDispVM.UseXAxis.Value = aDispConf.UseXAxisRange;
			aDispVM.XRange.SetRangeSilent(aDispConf.XAxisRange.Min, aDispConf.XAxisRange.Max);
		}

		/// <summary>
		/// Reads every option from the view model into the configuration, whichever one changed. It
		/// also hands the view model to the static display options used when spectra are
		/// preprocessed for display.
		/// </summary>
		private void displayOptionsVMToConfig(DisplayOptionsConfig aConfig)
		{
			var vm = MainVM.DisplayOptions;
			SpectrumPreProcessingForDisplay.DisplayOptions = vm;
			aConfig.UseSubBG = vm.UseSubBG.Value;
			aConfig.BackgroundSubtractionSize = vm.ShapeSize.Value;
			aConfig.UseXAxisRange = vm.UseXAxis.Value;
			var r = vm.XRange.GetRange();
			aConfig.XAxisRange.Min = r.Min;
			aConfig.XAxisRange.Max = r.Max;
		}

		#region navigation commands

		private void navigateToParticleManager()
		{
			mainViewManager.NavigateTo(NavigationTarget.ParticleManager);
		}

		/// <summary>
		/// Find-particles is reachable from the particle manager only, and only when the project
		/// has an image to analyse.
		/// </summary>
		private bool canNavigateToFindParticles()
		{
			return projectDataAndLogic.ImageWithCoordinatesOrNull != null && mainViewManager.IsNavigated(NavigationTarget.ParticleManager);
		}

		/// <summary>
		/// Chooses the image and mask to analyse. By default it takes the project's own. A custom
		/// image replaces the project image; if that image's coordinates object is not the same
		/// reference as the project image's and no custom mask was given, the project mask is
		/// dropped, because it belongs to the project image. For example, a batch image with its
		/// own coordinates gets no mask, while loadMaskFromFile passes the project image itself and
		/// so keeps the mask.
		/// </summary>
		private void navigateToFindParticles(RgbImageWithCoordinates aCustomImageOrNull = null, ImageMask aCustomExclusionMaskOrNull = null)
		{
			var exclusionMask = projectDataAndLogic.ExclusionMaskOrNull;
			if (aCustomExclusionMaskOrNull != null)
				exclusionMask = aCustomExclusionMaskOrNull;

			var image = projectDataAndLogic.ImageWithCoordinatesOrNull;
			if (aCustomImageOrNull != null)
			{
				image = aCustomImageOrNull;
				if (ReferenceEquals(aCustomImageOrNull.ImageCoordinates, projectDataAndLogic.ImageWithCoordinatesOrNull?.ImageCoordinates) == false && aCustomExclusionMaskOrNull == null)
				{
					exclusionMask = null;
				}
			}

			// Happens when the project has no image and no custom image was passed.
			if (image == null)
				throw new Exception("aImage is null");
			findParticlesIntegrator.SetImage(image, exclusionMask);
			mainViewManager.NavigateTo(NavigationTarget.FindParticles);
		}

		private bool canNavigateToMeasurement()
		{
			return measurementOrNull != null && mainViewManager.IsNavigated(NavigationTarget.ParticleManager);
		}

		/// <summary>
		/// Flags all particles if the user agrees, then keeps only flagged particles that have a
		/// VisualCenterPoint, since the measurement needs a position for each.
		/// </summary>
		private void navigateToMeasurement()
		{
			if (measurementOrNull == null)
				throw new Exception("MeasurementOrNull is null !");

			if (!askUserToFlagAllIfNothingFlagged()) return;

			var flaggedUnsorted = particleManagerIntegrator.GetSortedAndFlaggedParticleList();
			// The list is still empty when the user agreed to flag all but the project has no
			// particles.
			if (flaggedUnsorted.Count == 0) return;

			var flaggedWithMeasurementPointList = flaggedUnsorted.Where(x => x.VisualCenterPoint != null).ToList();

			if (flaggedWithMeasurementPointList.Any() == false)
			{
				DialogHelper.ShowInformation("Can not start Measurement. The selected Particles have no Measurement Position.");
				return;
			}

			measurementOrNull.Initialize(flaggedWithMeasurementPointList);
			mainViewManager.NavigateTo(NavigationTarget.Measurement);
		}

		/// <summary>
		/// Returns false only when the user cancels. Otherwise, if nothing was flagged, every
		/// particle is flagged, and callers check the resulting count themselves.
		/// </summary>
		private bool askUserToFlagAllIfNothingFlagged()
		{
			if (particleManagerIntegrator.GetSortedAndFlaggedParticleList().Count == 0)
			{
				if (DialogHelper.ShowOKCancel("No particle is flagged.\n\nFlag all particles and continue?", "ElvoTra Question", ElvoTraDialogIcon.Question, ElvoTraDialogResult.OK).IsNoOrCancel())
					return false;
				particleManagerIntegrator.FlagAll();

			}
			return true;
		}

		private bool canNavigateToTrueMatch()
		{
			return mainViewManager.IsNavigated(NavigationTarget.ParticleManager);
		}

		/// <summary>
		/// First checks that at least one particle in the whole project has a spectrum, before any
		/// flagging. It then passes only the flagged particles that have a spectrum to the matching
		/// step.
		/// </summary>
		private void navigateToTrueMatch()
		{
			if (projectDataAndLogic.ParticleList.Any(x => x.HasSpectrum) == false)
			{
				DialogHelper.ShowInformation("Please measure spectra first");
				return;
			}
			if (!askUserToFlagAllIfNothingFlagged()) return;
			var flaggedUnsorted = particleManagerIntegrator.GetSortedAndFlaggedParticleList();
			if (flaggedUnsorted.Count == 0) return;
			var flaggedWithSpectra = flaggedUnsorted.Where(x => x.HasSpectrum).ToList();

			if (flaggedWithSpectra.Count == 0)
			{
				DialogHelper.ShowInformation("None of the flagged particles has a spectrum");
				return;
			}

			trueMatch.Initialize(flaggedWithSpectra);
			mainViewManager.NavigateTo(NavigationTarget.TrueMatch);
		}

		private bool canNavigateToReport()
		{
			return mainViewManager.IsNavigated(NavigationTarget.ParticleManager);
		}

		/// <summary>
		/// The report receives every flagged particle together with the project image, which may be
		/// null.
		/// </summary>
		private void navigateToReport()
		{
			if (!askUserToFlagAllIfNothingFlagged()) return;
			var flaggedUnsorted = particleManagerIntegrator.GetSortedAndFlaggedParticleList();
			if (flaggedUnsorted.Count == 0) return;
			reportIntegrator.SetData(flaggedUnsorted, projectDataAndLogic.ImageWithCoordinatesOrNull);
			mainViewManager.NavigateTo(NavigationTarget.Report);
		}

		#endregion navigation commands

		#region back or dismiss

		/// <summary>
		/// Back is disabled when no view is shown and in the particle manager, and enabled in the
		/// measurement, matching and report views. In find-particles it is enabled when the finder
		/// has an earlier step, or when going back would end analysis of the first batch image
		/// while particles already exist.
		/// </summary>
		private bool canNavigateBack()
		{
			if (mainViewManager.IsNavigated(NavigationTarget.Nothing)) return false;
			if (mainViewManager.IsNavigated(NavigationTarget.FindParticles))
			{
				// Example: adding particles from a single image to a project with 12 particles
				// gives imagesAnalysed 0 and an empty queue, so Back returns to the particle
				// manager.
				bool backIsPreviousStep = imagesAnalysed < 1 && imagesRemainingToAnalyse.Any() == false && projectDataAndLogic.ParticleList.Any();
				return findParticlesIntegrator.HasPreviousStep() | backIsPreviousStep;
			}

			return mainViewManager.IsNavigated(NavigationTarget.ParticleManager) == false;
		}

		/// <summary>
		/// Inside find-particles, Back first steps back through the finder's own steps; it leaves
		/// the view only from the first step.
		/// </summary>
		private void checkDismissAndNavigateBack()
		{
			if (mainViewManager.IsNavigated(NavigationTarget.FindParticles) && findParticlesIntegrator.HasPreviousStep())
			{
				findParticlesIntegrator.SetPreviousStep();
				return;
			}

			if (checkDismissResultsWithUser() == false) return;
			cleanUpSubComponents();
			navigateToDefault();
		}

		/// <summary>
		/// Asks for confirmation only when the current measurement or matching view holds results
		/// that could still be attached; otherwise it returns true without a dialog.
		/// </summary>
		private bool checkDismissResultsWithUser()
		{
			bool hasDataToLoose = false;
			if (mainViewManager.IsNavigated(NavigationTarget.Measurement) && measurementOrNull != null && measurementOrNull.CanAttachSpectraToParticles())
				hasDataToLoose = true;
			if (mainViewManager.IsNavigated(NavigationTarget.TrueMatch) && trueMatch.CanAttachResultsToSpectra())
				hasDataToLoose = true;

			if (hasDataToLoose && DialogHelper.ShowOKCancel("Really dismiss the current data / results?", "ElvoTra Question", ElvoTraDialogIcon.Warning, ElvoTraDialogResult.OK).IsNoOrCancel())
				return false;
			return true;
		}

		/// <summary>
		/// Picks the view from the project contents: the particle manager if there are particles,
		/// find-particles on the project image and mask if there is only an image, and no view
		/// otherwise.
		/// </summary>
		private void navigateToDefault()
		{
			if (projectDataAndLogic.ParticleList.Any())
			{
				navigateToParticleManager();
				return;
			}

			if (projectDataAndLogic.ImageWithCoordinatesOrNull != null)
			{
				navigateToFindParticles();
				return;
			}

			mainViewManager.NavigateTo(NavigationTarget.Nothing);
		}

		#endregion back or dismiss

		#region use results

		/// <summary>
		/// In find-particles this is always enabled. In measurement and matching it needs results
		/// that can be attached.
		/// </summary>
		private bool canUseResults()
		{
			if (mainViewManager.IsNavigated(NavigationTarget.FindParticles)) return true;
			if (mainViewManager.IsNavigated(NavigationTarget.Measurement))
			{
				if (measurementOrNull?.CanAttachSpectraToParticles() == true)
					return true;
			}
			if (mainViewManager.IsNavigated(NavigationTarget.TrueMatch))
			{
				if (trueMatch.CanAttachResultsToSpectra())
					return true;
			}
			return false;
		}

		/// <summary>
		/// In find-particles, Use Results first moves the finder to its next step, and SetNextStep
		/// returning true means a step was taken and the view stays. After the last step the
		/// particles are committed. If images remain queued, the next one opens in find-particles
		/// and the method returns before any cleanup. The last image resets the counter and falls
		/// through.
		/// </summary>
		private void useResults()
		{
			if (mainViewManager.IsNavigated(NavigationTarget.FindParticles))
			{
				if (findParticlesIntegrator.SetNextStep() == true) return;
				// False when nothing was found or the user cancelled the overwrite dialog; the
				// view then stays open.
				if (finderCreateParticles() == false) return;

				imagesAnalysed++;
				if (imagesRemainingToAnalyse.Count > 0)
				{
					var nextImage = imagesRemainingToAnalyse.First();
					imagesRemainingToAnalyse.RemoveAt(0);
					navigateToFindParticles(nextImage);
					return;
				}
				else
				{
					imagesAnalysed = 0;
				}
			}
			else if (mainViewManager.IsNavigated(NavigationTarget.Measurement))
			{
				// Only an explicit false stops here; the result is a nullable bool because
				// measurementOrNull may be null.
				var asSucceed = measurementOrNull?.AttachSpectraToParticles();
				if (asSucceed == false)
					return;
				// Raises the change event on the project; the handler set up in initializeMainVM
				// uses it to mark the project as unsaved.
				projectDataAndLogic.SendParticlesChangedEvent(ParticlesChangedEventArgs.CreateParticlePropertiesChanged());
			}
			else if (mainViewManager.IsNavigated(NavigationTarget.TrueMatch))
			{
				bool AsSucceed = trueMatch.AttachResultsToSpectra();
				if (AsSucceed == false)
					return;
				projectDataAndLogic.SendParticlesChangedEvent(ParticlesChangedEventArgs.CreateParticlePropertiesChanged());
			}

			// Every path that reaches this point clears the sub-views and then shows the default
			// view, including the calls made from the save dialogs.
			cleanUpSubComponents();
			navigateToDefault();
		}

		#endregion use results

		/// <summary>
		/// Clears the state of the measurement, matching and report views; the measurement is
		/// absent when no hardware is connected.
		/// </summary>
		private void cleanUpSubComponents()
		{
			measurementOrNull?.CleanUp();
			trueMatch.CleanUp();
			reportIntegrator.CleanUp();
		}

		#region handle image

		/// <summary>
		/// The command is already disabled without an image, but the method checks again and does
		/// nothing in that case.
		/// </summary>
		private void saveImageToFile()
		{
			var image = projectDataAndLogic.ImageWithCoordinatesOrNull;
			if (image == null) return;
			ImageSaveAndLoadHelper.SaveImageToFile(image, saveLoadSettings);
		}

		private void saveImageToWipFile()
		{
			var image = projectDataAndLogic.ImageWithCoordinatesOrNull;
			if (image == null) return;
			ImageSaveAndLoadHelper.SaveImageToClipboardAsWip(image);
		}

		/// <summary>
		/// The mask file is loaded at the project image's pixel size. Find-particles opens on the
		/// project image itself, so its coordinates match and the project mask is set first, then
		/// replaced by the loaded one.
		/// </summary>
		private void loadMaskFromFile()
		{
			var image = projectDataAndLogic.ImageWithCoordinatesOrNull;
			if (image == null) return;

			var mask = ImageSaveAndLoadHelper.LoadMaskFromFileOrNull(image.RgbMat.Size(), saveLoadSettings);
			// Null means nothing was loaded, and the view stays as it is.
			if (mask != null)
			{
				navigateToFindParticles(image);
				findParticlesIntegrator.SetMask(mask);
				// Disposed right after SetMask, so this method keeps no reference to the loaded
				// mask.
				mask.Dispose();
			}
		}

		#endregion handle image

		#region import

		/// <summary>
		/// The file-name list is passed to the loader as given. Loaded images get coordinates
		/// first; the loaded images that ended up without a wrapper are disposed, and the rest go
		/// to newImagesAskUser.
		/// </summary>
		public bool LoadImagesFromFilesAndAskUser(List<string> aFileNames = null)
		{
			Logger.LogWithCall();
			var loadedImages = imageWithCoordinatesLoader.LoadImagesWithProgress(aFileNames);
			// Nothing was loaded, so the user is not asked anything and the method reports false.
			if (loadedImages.Any() == false) return false;

			var images = ensureImagesHaveCoordinatesAndTellUser(loadedImages, projectDataAndLogic.ImageWithCoordinatesOrNull);

			//dispose opened images that are not used (set to project or particles)
			loadedImages.Where(x => images.Any(y => ReferenceEquals(y.RgbMat, x.ImageRgb.RgbMat)) == false).ToList().ForEach(x => x.ImageRgb.Dispose());

			// Every image was skipped for wrong dimensions; the list is empty at this point.
			if (images.Any() == false)
			{
				images.ForEach(x => x.Dispose());
				return false;
			}

			return newImagesAskUser(images);
		}

		/// <summary>
		/// Starts a fresh batch and builds the dialog options: "Use as Main Image" appears only for
		/// a single image, and Cancel only when the call may be cancelled. With 3 cancellable
		/// images, for example, the choices are New Project, Add Particles and Cancel.
		/// </summary>
		private bool newImagesAskUser(List<RgbImageWithCoordinates> aImagesWithCoordinates, ImageMask aExclusionMaskOrNull = null, bool aIsCancellable = true)
		{
			imagesRemainingToAnalyse = new List<RgbImageWithCoordinates>();
			imagesAnalysed = 0;

			LoadOptions loadOptions = LoadOptions.Default;
			if (aImagesWithCoordinates.Count == 1) loadOptions |= LoadOptions.UseAsMainImage;
			if (aIsCancellable) loadOptions |= LoadOptions.Cancellable;

			// A project without data skips the dialog and always creates a new project.
			var loadKind = getLoadKindFromUserIfNecessary(loadOptions, ProjectHasData());
			if (loadKind == LoadKind.Cancel)
			{
				aImagesWithCoordinates.ForEach(x => x.Dispose());
				aExclusionMaskOrNull?.Dispose();
				return false;
			}
			else if (loadKind == LoadKind.CreateNewProject)
			{
				// The user may keep the current project or the save may fail; what happens next
				// depends on whether the call can be cancelled.
				if (IsProjectCloseOkAskUser() == false)
					return reAskUserOrDispose(aImagesWithCoordinates, aExclusionMaskOrNull, aIsCancellable);
				createNewProjectWithTemporaryImages(aImagesWithCoordinates, aExclusionMaskOrNull);
			}
			else if (loadKind == LoadKind.UseAsMainImage)
			{
				if (isOverwriteMainImageOkAskUser() == false)
					return reAskUserOrDispose(aImagesWithCoordinates, aExclusionMaskOrNull, aIsCancellable);

				useAsMainImage(aImagesWithCoordinates[0], aExclusionMaskOrNull);
			}
			else if (loadKind == LoadKind.AddToCurrent)
			{
				findAndAddParticlesToCurrentProject(aImagesWithCoordinates, aExclusionMaskOrNull);
			}
			return true;
		}

		/// <summary>
		/// A call that cannot be cancelled, such as a stitched import, shows the load dialog again
		/// until the user picks a choice that proceeds. A call that can be cancelled disposes the
		/// images and mask and reports false.
		/// </summary>
		private bool reAskUserOrDispose(List<RgbImageWithCoordinates> aImagesWithCoordinates, ImageMask aExclusionMaskOrNull, bool aIsCancellable)
		{
			if (aIsCancellable == false)
				return newImagesAskUser(aImagesWithCoordinates, aExclusionMaskOrNull, aIsCancellable);

			aImagesWithCoordinates.ForEach(x => x.Dispose());
			aExclusionMaskOrNull?.Dispose();
			return false;
		}

		/// <summary>
		/// The first image becomes the project image and is owned by the project, and the rest are
		/// queued. Only the queued images are recorded for disposal, and only after
		/// createNewProjectWithImage has run, since that may call
		/// findParticlesIntegrator.NavigateAway.
		/// </summary>
		private void createNewProjectWithTemporaryImages(List<RgbImageWithCoordinates> aImagesWithCoordinates, ImageMask aExclusionMaskOrNull)
		{
			imagesRemainingToAnalyse = aImagesWithCoordinates.Skip(1).ToList();
			imagesToDispose?.ForEach(x => x.Dispose());
			imagesToDispose = null;

			createNewProjectWithImage(aImagesWithCoordinates.First(), aExclusionMaskOrNull);
			imagesToDispose = imagesRemainingToAnalyse.ToList();
		}

		/// <summary>
		/// Keeps references to the old image and mask and swaps in the new ones. It navigates first
		/// and only then disposes the old objects, so nothing in between uses a disposed image. The
		/// old mask is disposed only when a new mask replaced it.
		/// </summary>
		private void useAsMainImage(RgbImageWithCoordinates aImageWithCoordinates, ImageMask aExclusionMaskOrNull)
		{
			cleanUpSubComponents();
			var imageToDispose = projectDataAndLogic.ImageWithCoordinatesOrNull;
			var exclusionMaskToDispose = projectDataAndLogic.ExclusionMaskOrNull;
			projectDataAndLogic.SetImage(aImageWithCoordinates);
			if (aExclusionMaskOrNull != null)
				projectDataAndLogic.SetExclusionMask(aExclusionMaskOrNull);
			particleManagerIntegrator.NewMainImage();
			navigateToDefault();

			if (aExclusionMaskOrNull != null)
				exclusionMaskToDispose?.Dispose();
			imageToDispose?.Dispose();
		}

		/// <summary>
		/// None of these images become the project image, so all of them, the first included, are
		/// recorded for disposal, together with the mask. Analysis starts on the first image; when
		/// that image has its own coordinates and no mask is given, the project mask is not used.
		/// </summary>
		private void findAndAddParticlesToCurrentProject(List<RgbImageWithCoordinates> aImagesWithCoordinates, ImageMask aExclusionMaskOrNull)
		{
			imagesRemainingToAnalyse = aImagesWithCoordinates.Skip(1).ToList();
			imagesToDispose?.ForEach(x => x.Dispose());
			imagesToDispose = aImagesWithCoordinates.ToList();

			this.exclusionMaskToDispose?.Dispose();
			this.exclusionMaskToDispose = aExclusionMaskOrNull;

			cleanUpSubComponents();
			navigateToFindParticles(aImagesWithCoordinates.First(), aExclusionMaskOrNull);
		}

		/// <summary>
		/// An empty project returns CreateNewProject without a dialog. Otherwise Add Particles is
		/// preselected, and any result that matches none of the buttons, including Cancel, returns
		/// Cancel.
		/// </summary>
		private LoadKind getLoadKindFromUserIfNecessary(LoadOptions aLoadOptions, bool aProjectHasData)
		{
			if (aProjectHasData == false)
				return LoadKind.CreateNewProject;

			var buttonCreateNewProject = new ElvoTraDialogResult("New Project");
			var buttonAddParticles = new ElvoTraDialogResult("Add Particles");
			var buttonUseAsMainImage = new ElvoTraDialogResult("Use as Main Image");
			var options = new List<ElvoTraDialogResult>() { buttonCreateNewProject, buttonAddParticles };

			string dialogExtraInfo = "";

			if (aLoadOptions.HasFlag(LoadOptions.UseAsMainImage))
			{
				options.Add(buttonUseAsMainImage);
				dialogExtraInfo = "- Use the image as a new main image for the current Project\n";
			}
			if (aLoadOptions.HasFlag(LoadOptions.Cancellable))
			{
				options.Add(ElvoTraDialogResult.Cancel);
			}

			var text = "Please choose whether you want to" +
						"\n\n" +
						"- Create a new project" + "\n" +
						"- Use the image for adding Particles to the current Project" + "\n" +
						(dialogExtraInfo) +
						"\n" +
						"You can still save your current project if you press \"New Project\".";

			var results = new ElvoTraDialogResults(options.ToArray());
			results.PreSelectedResult = buttonAddParticles;

			var result = DialogHelper.ShowMessageBox(text, "Question", results, ElvoTraDialogIcon.Question);
			if (result == buttonCreateNewProject)
				return LoadKind.CreateNewProject;
			if (result == buttonAddParticles)
				return LoadKind.AddToCurrent;
			if (result == buttonUseAsMainImage)
				return LoadKind.UseAsMainImage;
			return LoadKind.Cancel;
		}

		/// <summary>
		/// Gives each loaded image coordinates. Coordinates read from its file are used as they
		/// are. Without them and without a project image, default coordinates are built from the
		/// image's own width and height at origin 0,0,0. Without them but with a project image, the
		/// pixel size must equal the project image's exactly, and the image then shares the
		/// project's coordinates object. For example, with a 2048x1536 project image, a 2048x1536
		/// file is accepted and a 1024x768 file is skipped.
		/// </summary>
		private static List<RgbImageWithCoordinates> ensureImagesHaveCoordinatesAndTellUser(List<LoadedImage> aLoadedImages, RgbImageWithCoordinates aProjectImageWithCoordinatesOrNull)
		{
			var fileNamesWithoutCoordinates = new List<string>();
			var fileNamesWithInvalidDimensions = new List<string>();
			var images = new List<RgbImageWithCoordinates>();
			foreach (var image in aLoadedImages)
			{
				var coordinates = image.CoordinatesOrNull;
				if (coordinates == null)
				{
					if (aProjectImageWithCoordinatesOrNull == null)
					{
						coordinates = new ImageCoordinates(image.ImageRgb.RgbMat.Width, image.ImageRgb.RgbMat.Height, new RealPositionMicrons(0, 0, 0), 0);
						fileNamesWithoutCoordinates.Add(image.ImageCoordinatesFileNameForErrorMessage);
					}
					else
					{
						var projectMat = aProjectImageWithCoordinatesOrNull.RgbMat;
						bool validDimensions = image.ImageRgb.RgbMat.Width == projectMat.Width && image.ImageRgb.RgbMat.Height == projectMat.Height;
						if (validDimensions == false)
						{
							fileNamesWithInvalidDimensions.Add(image.ImageCoordinatesFileNameForErrorMessage);
							continue;
						}
						coordinates = aProjectImageWithCoordinatesOrNull.ImageCoordinates;
					}
				}
				// The new wrapper shares the loaded RgbMat, which is how the caller tells used
				// images from unused ones by reference.
				var imageWithCoordinates = new RgbImageWithCoordinates(image.ImageRgb.RgbMat, coordinates);
				images.Add(imageWithCoordinates);
			}

			if (fileNamesWithoutCoordinates.Any())
				DialogHelper.ShowWarning("Image Coordinate File(s) not found:\n\n" + string.Join("\n", fileNamesWithoutCoordinates) + "\n\nCreating default coordinates with pixel size 1µm. Note that particle properties might not be correct.");

			if (fileNamesWithInvalidDimensions.Any())
				DialogHelper.ShowWarning("Image Coordinate File(s) not found:\n\n" + string.Join("\n", fileNamesWithInvalidDimensions) + "\n\nSkipping image(s).");

			return images;
		}

		/// <summary>
		/// Asks about closing the current project before the file dialog opens, and returns false
		/// if the user keeps it or picks no file.
		/// </summary>
		public bool ImportBigStitchingWithOpenFileDialog()
		{
			if (IsProjectCloseOkAskUser() == false)
				return false;

			string bigStitchingFilenameToLoad = OpenFileDialog.ShowAndGetFileNameOrNull("Open Big Stitching Images", "Big Stitching Image Files|*.xml");
			if (bigStitchingFilenameToLoad == null)
				return false;

			return importBigStitching(bigStitchingFilenameToLoad, false);
		}

		/// <summary>
		/// Skips both the close check and the file dialog, and deletes the stitching folder after a
		/// successful load.
		/// </summary>
		public bool ImportBigStitchingAndDelete(string aFileName)
		{
			return importBigStitching(aFileName, true);
		}

		/// <summary>
		/// The panorama is offered as a single image that cannot be cancelled, so the dialog
		/// repeats until the user picks a choice that proceeds. The load dialog's result is not
		/// used here, and the method returns true. Cancelling the loader's progress raises
		/// OperationCanceledException, which returns false without deleting anything.
		/// </summary>
		private bool importBigStitching(string aBigStitchingFileName, bool aDeleteFolder)
		{
			Logger.LogWithCall();
			try
			{
				var loadedBigStitchingImage = StitchingImageLoader.LoadImageWithProgress(aBigStitchingFileName);
				if (loadedBigStitchingImage == null)
					return false;

				var panoramaImage = new RgbImageWithCoordinates(loadedBigStitchingImage.ImageRGB.RgbMat, loadedBigStitchingImage.Coordinates);
				var images = new List<RgbImageWithCoordinates> { panoramaImage };

				newImagesAskUser(images, loadedBigStitchingImage.ExclusionMaskOrNull, aIsCancellable: false);

				if (aDeleteFolder)
				{
					deleteBigStitchingFolder(aBigStitchingFileName);
				}
				return true;
			}
			catch (OperationCanceledException) { return false; }
		}

		/// <summary>
		/// Deletes the folder, with its contents, only when the folder name starts with the
		/// stitching directory prefix. A failure is shown to the user and not thrown.
		/// </summary>
		private static void deleteBigStitchingFolder(string aBigStitchingFileName)
		{
			string directory = System.IO.Path.GetDirectoryName(aBigStitchingFileName);
			bool dirNameStartsWithSS = System.IO.Path.GetFileName(directory)?.StartsWith(ElvoTra.Base.ImageAlgorithm.ImageStitching.StitchingImagesToFile.BigStitchingDirectoryPrefix) == true;

			if (dirNameStartsWithSS)
			{
				try
				{
					System.IO.Directory.Delete(directory, true);
				}
				catch (Exception e)
				{
					ElvoTra.Base.DialogHelper.ShowError("Could not delete temporary Stitching directory:\n" + directory + "\n\n" + e.Message, "ElvoTra Error", e.ToString());
				}
			}
		}
		#endregion import

		/// <summary>
		/// Leaves an empty project with no file name and clears the sub-views.
		/// </summary>
		public void ClearProject()
		{
			createNewProject(new List<Particle>(), null, null);
			MainVM.ProjectFileInfoVM.SetNoFileName();
			cleanUpSubComponents();
		}

		/// <summary>
		/// The new project is marked untitled and changed, and analysis starts on its image because
		/// find-particles falls back to the project image.
		/// </summary>
		private void createNewProjectWithImage(RgbImageWithCoordinates aImageWithCoordinates, ImageMask aExclusionMaskOrNull = null)
		{
			cleanUpSubComponents();
			createNewProject(new List<Particle>(), aImageWithCoordinates, aExclusionMaskOrNull);
			navigateToFindParticles();

			MainVM.ProjectFileInfoVM.SetUntitled();
			MainVM.ProjectFileInfoVM.ProjectHasChanged();
		}

		/// <summary>
		/// Keeps the old image and mask until the new data is installed and find-particles has been
		/// left, and only then disposes them. The name counter is set to the number of particles,
		/// so names of new particles continue after them.
		/// </summary>
		private void createNewProject(List<Particle> aParticleList, RgbImageWithCoordinates aImageWithCoordinatesOrNull, ImageMask exclusionMaskOrNull)
		{
			string imageInfo = "";
			if (aImageWithCoordinatesOrNull != null)
			{
				OpenCvSharp.Mat mat = aImageWithCoordinatesOrNull.RgbMat;
				imageInfo = ", Image: " + mat.Width + "x" + mat.Height;
			}

			Logger.LogWithCall(aParticleList.Count + " Particles" + imageInfo);

			var image = projectDataAndLogic.ImageWithCoordinatesOrNull;
			var exclusionMask = projectDataAndLogic.ExclusionMaskOrNull;
			projectDataAndLogic.NewProject(aParticleList, aImageWithCoordinatesOrNull, exclusionMaskOrNull);
			particleManagerIntegrator.NewProject();
			if (mainViewManager.IsNavigated(NavigationTarget.FindParticles))
			{
				findParticlesIntegrator.NavigateAway();
			}
			image?.Dispose();
			exclusionMask?.Dispose();
			particleNameStartNumber = aParticleList.Count;
		}

		#region save / load particle project
		/// <summary>
		/// A failed load shows an error and returns false before anything is replaced, so the
		/// current project stays as it was.
		/// </summary>
		public bool LoadParticleProject(string aFileNameOrNull = null)
		{
			if (IsProjectCloseOkAskUser() == false)
				return false;
			if (aFileNameOrNull == null)
				aFileNameOrNull = projectLoadSave.GetOpenFileName();
			if (aFileNameOrNull == null)
				return false;

			ProjectLoadSave.ProjectLoadResult loadedProjectOrNull = null;
			Logger.LogWithCall("Loading Project \"" + aFileNameOrNull + "\"", LogLevel.Info);
			try
			{
				loadedProjectOrNull = projectLoadSave.LoadProjectWithProgress(aFileNameOrNull);
			}
			catch (ElvoTra.Base.Persistence.PersistenceLoadException e)
			{
				DialogHelper.ShowError("Could not load file \"" + aFileNameOrNull + "\":\n\n" + e.Message);
			}
			catch (Exception e)
			{
				FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(e, "Error loading particle project");
			}

			if (loadedProjectOrNull == null)
				return false;

			cleanUpSubComponents();
			createNewProject(loadedProjectOrNull.ProjectData.ParticleList, loadedProjectOrNull.ProjectData.ImageWithCoordinatesOrNull, loadedProjectOrNull.ProjectData.ExclusionMaskOrNull);
			navigateToDefault();

			MainVM.ProjectFileInfoVM.SetFileName(loadedProjectOrNull.FileName);
			ElvoTra.Base.Persistence.RecentFiles.AddFileName(loadedProjectOrNull.FileName);
			return true;
		}

		/// <summary>
		/// An untitled project, or one without a file name, goes through Save As; otherwise it is
		/// saved under its current name after the demo-mode check.
		/// </summary>
		private bool saveParticleProjectOrSaveAs()
		{
			if (MainVM.ProjectFileInfoVM.IsUntitled || MainVM.ProjectFileInfoVM.FullFileName == null)
			{
				return saveParticleProjectAs();
			}
			else
			{
				if (askUserLoadSaveDemoModeOk() == false) return false;
				saveParticleProject(MainVM.ProjectFileInfoVM.FullFileName);
			}
			return lastSaveSucceeded;
		}

		private bool saveParticleProjectAs()
		{
			if (askUserLoadSaveDemoModeOk() == false) return false;
			var fileName = projectLoadSave.GetSaveFileNameOrNull();
			if (fileName == null)
				return false;
			saveParticleProject(fileName);
			return lastSaveSucceeded;
		}

		/// <summary>
		/// Licensed use skips the question; in demo mode only OK continues.
		/// </summary>
		private bool askUserLoadSaveDemoModeOk()
		{
			return isParticleScoutLicensed || DialogHelper.ShowOKCancel("Demo Mode Warning: Max 10 Particles are loaded/saved with a particle scout project file.\n\nReally continue?", "ElvoTra Question", ElvoTraDialogIcon.Warning).IsYesOrOK();
		}

		/// <summary>
		/// If measured spectra are still unattached, the user is offered to attach them first
		/// through useResults, which also changes the view.
		/// </summary>
		private void saveParticleProject(string aFileName)
		{
			Logger.LogWithCall("Saving Project \"" + aFileName + "\"", LogLevel.Info);

			//Attach spectra to particles
			if (measurementOrNull?.CanAttachSpectraToParticles() == true)
			{
				if (DialogHelper.ShowYesNo("You have measured spectra without assigning it to particles.\n\nAssign spectra to particles before saving particle project?", "ElvoTra Question", ElvoTraDialogIcon.Warning) == ElvoTraDialogResult.Yes)
				{
					useResults();
				}
			}

			// Reset before the attempt and set to true only after the file is written and the file
			// name recorded, so any exception leaves it false.
			lastSaveSucceeded = false;
			try
			{
				projectLoadSave.SaveProjectWithProgress(projectDataAndLogic, aFileName);
				MainVM.ProjectFileInfoVM.SetFileName(aFileName);
				ElvoTra.Base.Persistence.RecentFiles.AddFileName(aFileName);
				lastSaveSucceeded = true;
			}
			catch (Exception e)
			{
				FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(e, "Error saving particle project");
			}
		}

		#endregion save / load particle project
		/// <summary>
		/// An image alone counts as data, even without particles.
		/// </summary>
		public bool ProjectHasData()
		{
			return projectDataAndLogic.ParticleList.Any() || projectDataAndLogic.ImageWithCoordinatesOrNull != null;
		}

		public bool ProjectHasImage()
		{
			return projectDataAndLogic.ImageWithCoordinatesOrNull != null;
		}

		public bool IsProjectCloseOkAskUser()
		{
			return isProjectCloseOkAskUser(true);
		}

		/// <summary>
		/// Returns true when there is nothing to save or the user answers No, and false on Cancel.
		/// On Yes it attaches pending spectra if there are any, then returns whether the save
		/// succeeded, so cancelling the save dialog also returns false. Only the public wrapper
		/// calls this, and it always passes true.
		/// </summary>
		private bool isProjectCloseOkAskUser(bool aIsCancellable)
		{
			bool haveSpectraWithoutAssigneningToParticles = measurementOrNull?.CanAttachSpectraToParticles() == true;
			bool projectHaveChanges = ProjectHasData() && MainVM.ProjectFileInfoVM.ProjectChanged;

			if (haveSpectraWithoutAssigneningToParticles || projectHaveChanges)
			{
				var message = "You have unsaved data in your particle project.\n\nSave particle project?";
				if (haveSpectraWithoutAssigneningToParticles)
					message = "You have measured spectra without assigning it to particles.\n\nAssign spectra to particles and save particle project?";
				ElvoTraDialogResult result;
				if (aIsCancellable)
				{
					result = DialogHelper.ShowYesNoCancel(message, "ElvoTra Question", ElvoTraDialogIcon.Warning);
					if (result == ElvoTraDialogResult.Cancel)
						return false;
				}
				else
				{
					result = DialogHelper.ShowYesNo(message, "ElvoTra Question", ElvoTraDialogIcon.Warning);
				}

				if (result == ElvoTraDialogResult.Yes)
				{
					if (haveSpectraWithoutAssigneningToParticles)
						useResults();
					return saveParticleProjectOrSaveAs();
				}
			}
			return true;
		}

		/// <summary>
		/// Asks only when a main image already exists.
		/// </summary>
		private bool isOverwriteMainImageOkAskUser()
		{
			if (projectDataAndLogic.ImageWithCoordinatesOrNull == null) return true;
			return DialogHelper.ShowOKCancel("This will overwrite your main particle image.\n\nReally overwrite?", "ElvoTra Question", ElvoTraDialogIcon.Question).IsYesOrOK();
		}

		/// <summary>
		/// Takes the finder's results. When the project already has particles, it asks whether to
		/// add or overwrite, with Cancel preselected. A custom material name adds one spectrum
		/// entry carrying only that material to each new particle. Overwriting also restarts the
		/// naming at 1.
		/// </summary>
		private bool finderCreateParticles()
		{
			var particleList = findParticlesIntegrator.GetResults();
			if (!particleList.Any())
			{
				DialogHelper.ShowInformation("No Particles found or all filtered");
				return false;
			}

			bool clearParticleList;
			if (projectDataAndLogic.ParticleList.Any())
			{
				var buttonOverwrite = new ElvoTraDialogResult("Overwrite");
				var buttonAdd = new ElvoTraDialogResult("Add");
				var results = new ElvoTraDialogResults(buttonAdd, buttonOverwrite, ElvoTraDialogResult.Cancel);
				results.PreSelectedResult = ElvoTraDialogResult.Cancel;

				var result = DialogHelper.ShowMessageBox("There are already particles in your project.\n\nDo you want to overwrite the current particle list?", "Overwrite?", results, ElvoTraDialogIcon.Warning);
				if (result.IsNoOrCancel()) return false;

				clearParticleList = result == buttonOverwrite;
			}
			else
			{
				clearParticleList = true;
			}

			string aCustomMaterialName = findParticlesIntegrator.GetCustomMaterialOrNull();
			if (string.IsNullOrWhiteSpace(aCustomMaterialName) == false)
			{
				particleList.ForEach(x => x.ParticleSpectrumList.Add(new SpectrumAndMaterial() { Material = new Material(aCustomMaterialName) }));
			}

			bool resetParticleStartNumber = clearParticleList;
			setParticleNames(particleList, resetParticleStartNumber);

			if (clearParticleList)
				projectDataAndLogic.SetParticleList(particleList);
			else
				projectDataAndLogic.AddParticleList(particleList);

			return true;
		}

		/// <summary>
		/// Numbers particles after the counter and advances it. With a counter of 10 and no reset,
		/// 3 particles are named "11", "12" and "13", and the counter becomes 13; with a reset they
		/// are named "1", "2" and "3", and the counter becomes 3.
		/// </summary>
		private void setParticleNames(List<Particle> particleList, bool aResetParticleStartNumber)
		{
			if (aResetParticleStartNumber)
			{
				particleNameStartNumber = 0;
			}
			particleList.ForEach((x, i) => x.Name = (i + 1 + particleNameStartNumber).ToString());
			particleNameStartNumber += particleList.Count;
		}

		/// <summary>
		/// Exports the particle list and the project image; the exclusion mask is not passed.
		/// </summary>
		private void exportZeiss()
		{
			zeissImportExport.ExportZeiss(new ProjectData(projectDataAndLogic.ParticleList, projectDataAndLogic.ImageWithCoordinatesOrNull));
		}

		/// <summary>
		/// A null result from the importer leads back to the default view and returns false. Of the
		/// imported images, only the first becomes the project image.
		/// </summary>
		public bool ImportZeiss(string aFileName = null)
		{
			if (IsProjectCloseOkAskUser() == false)
				return false;

			var zeissParticles = zeissImportExport.ImportZeissOrNull(aFileName);
			if (zeissParticles == null)
			{
				navigateToDefault();
				return false;
			}

			var particles = zeissParticles.ParticleList;
			RgbImageWithCoordinates image = null;
			if (zeissParticles.Images.Any())
				image = zeissParticles.Images[0];

			cleanUpSubComponents();
			createNewProject(particles, image, null);
			navigateToDefault();
			return true;
		}

		public bool ImportFromASCIIGetFileNameAndImport()
		{
			if (IsProjectCloseOkAskUser() == false)
				return false;
			var fileName = ImportExport.Import.ImportFromASCII.GetFileNameForParticlesOrNull();
			if (fileName == null)
				return false;
			return ImportFromASCII(fileName);
		}

		/// <summary>
		/// Unlike the method above it, this public entry does no close check. The imported project
		/// is marked untitled but not changed.
		/// </summary>
		public bool ImportFromASCII(string aFileName)
		{
			var data = ImportExport.Import.ImportFromASCII.Import(aFileName);
			if (data == null) return false;

			createNewProject(data.ParticleList, data.ImageWithCoordinatesOrNull, data.ExclusionMaskOrNull);
			navigateToDefault();

			MainVM.ProjectFileInfoVM.SetUntitled();

			return true;
		}

		/// <summary>
		/// Always shows the particle manager afterwards, even when the given list is empty.
		/// </summary>
		public bool CreateNewProject(ProjectData aData)
		{
			if (IsProjectCloseOkAskUser() == false)
				return false;

			createNewProject(aData.ParticleList, aData.ImageWithCoordinatesOrNull, aData.ExclusionMaskOrNull);
			navigateToParticleManager();

			MainVM.ProjectFileInfoVM.SetUntitled();
			return true;
		}

		/// <summary>
		/// The sub-views are cleaned up before the project data they may refer to is disposed, and
		/// the configuration is saved on the way.
		/// </summary>
		public void Dispose()
		{
			cleanUpSubComponents();
			measurementPointFinder?.Dispose();
			configManager.SaveConfiguration();
			elvotraControlModelsCreatorOrNull?.Dispose();
			elvotraControlModelsCreatorOrNull = null;
			projectDataAndLogic.Dispose();
		}

		private void showMeasurementPointFinder()
		{
			measurementPointFinder.ShowDialog();
		}

		/// <summary>
		/// The user's answer to the load dialog; getLoadKindFromUserIfNecessary maps every
		/// unmatched dialog result to Cancel.
		/// </summary>
		enum LoadKind
		{
			CreateNewProject,
			UseAsMainImage,
			AddToCurrent,
			Cancel,
		}

		/// <summary>
		/// Bit flags combined in newImagesAskUser; each one adds a button to the load dialog.
		/// </summary>
		[Flags]
		enum LoadOptions
		{
			Default = 0,
			Cancellable = 1,
			UseAsMainImage = 2,
		}
	}
}
