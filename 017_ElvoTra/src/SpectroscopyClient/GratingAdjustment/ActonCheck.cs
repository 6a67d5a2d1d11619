/*
 * Runs an on-axis check of an Acton grating and writes that grating's Offset and GAdjust values to
 * the spectrograph. The constructor wires the view-model commands and loads the selected grating's
 * stored values into ActonCheckVM. Writing sends the edited values to the device and restarts it,
 * then reloads the grating and raises OnMoveToGratingAndDesiredWavelength. A check collects
 * calibration-line spectra through a pipeline built from the CCD sensor geometry and the
 * calibration parameters. It then records the peak-position errors as a new result and copies them
 * to the clipboard as a tab-separated table. The cts/runningTask pair marks a running check and
 * gates the start and cancel commands.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;
using ElvoTra.SpectrumEvaluation;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
	class ActonCheck
	{
		private readonly ISpectrographCalibration spectrographProxy;
		private readonly IActonSetup actonSetup;
		private readonly CCDClient ccdClient;
		private readonly ListParameter<SpectroscopyClient.SpectrographCalibration.GratingAndGroupVM> gratingsVMParam;

		/// <summary>
		/// Loaded once per spectrograph type; the cast throws unless the loaded info is an
		/// ActonInfo, and its AutoIntensity counts drive the integration-time optimizer.
		/// </summary>
		private readonly ActonInfo calibrationParameters;

		public ActonCheckVM VM { get; } = new ActonCheckVM();

		/// <summary>
		/// Non-null only while a check runs, so the command predicates use it as the "running"
		/// flag.
		/// </summary>
		private CancellationTokenSource cts;
		/// <summary>
		/// Kept so StopMeasurementShowProgress can await the same check task that
		/// startActonCheckMeasurement awaits.
		/// </summary>
		private Task runningTask;


		public event Action<GratingNr> OnMoveToGratingAndDesiredWavelength;

		public ActonCheck(ISpectrographCalibration aSpectrographProxy, IActonSetup aActonSetup, CCDClient aCCDClient, string aSpectrographType, ListParameter<SpectroscopyClient.SpectrographCalibration.GratingAndGroupVM> aGratingsVMParam)
		{
			spectrographProxy = aSpectrographProxy;
			actonSetup = aActonSetup;
			ccdClient = aCCDClient;
			gratingsVMParam = aGratingsVMParam;
			calibrationParameters = (ActonInfo)SpectrographInfoBase.LoadSpectrographInfoFromCSVOrThrow(aSpectrographType);

			// Writing is offered only after the user edits Offset or GAdjust. Starting a check
			// needs unedited values, so each check runs against the values last loaded from the
			// grating.
			VM.WriteToEEPROMCommand = new ActionCommand(() => writeActonEEPROMAndResetShowProgress(), () => VM.ValuesChanged);
			VM.StartCheckMeasurementCommand = new ActionCommand(() => startActonCheckMeasurement(), () => !VM.ValuesChanged && (cts == null));
			VM.CancelCommand = new ActionCommand(() => cts.Cancel(), () => cts != null);
			VM.UndoValuesCommand = new ActionCommand(() => UpdateCurrentActonGrating(), () => VM.ValuesChanged);
			// Selecting another grating reloads its stored values and discards unsaved edits.
			gratingsVMParam.OnParameterChanged += () => UpdateCurrentActonGrating();
			UpdateCurrentActonGrating();
		}

		public void StopMeasurementShowProgress()
		{
			// Both must be set; cts alone gives nothing to await after cancelling.
			if ((cts != null) && (runningTask != null))
			{
				ProgressHelper.ShowCatchOCE("Stopping Measurement", async (progress) =>
				{
					cts.Cancel();
					await runningTask;
				});
			}
		}

		public void UpdateCurrentActonGrating()
		{
			if (gratingsVMParam.Value == null)
				throw new Exception("gratingsVMParam.Value == null");
			
			// The cast assumes every grating in the list is an ActonGrating.
			var currentGrating = (ActonGrating)gratingsVMParam.Value.Grating;

			VM.Offset.ValueSilent = currentGrating.OffsetValue;
			VM.GAdjust.ValueSilent = currentGrating.GAdjustValue;
			// Cleared after the silent sets, so the loaded values count as unchanged and writing
			// is disabled again.
			VM.ValuesChanged = false;
		}

		private void writeActonEEPROMAndResetShowProgress()
		{
			if (gratingsVMParam.Value == null)
				throw new Exception("gratingsVMParam.Value == null");

			var aGrating = (ActonGrating)gratingsVMParam.Value.Grating;

			// Read only after ShowCatchOCE returns, so the move event fires only when write,
			// restart and reload all completed.
			bool aSuccess = false;
			ProgressHelper.ShowCatchOCE("Writing values and restarting", async (progress) =>
			{
				try
				{
					int aOffsetValue = VM.Offset.Value;
					int aGAdjustValue = VM.GAdjust.Value;
					await actonSetup.WriteGratingValues(aGrating.GratingNumber, aOffsetValue, aGAdjustValue);
					await actonSetup.RestartSpectrograph();
					// Single throws when no installed grating, or more than one, has this number.
					var grating = (await actonSetup.GetInstalledGratings()).Single(g => g.GratingNumber == aGrating.GratingNumber);
					// Refreshes the shared list entry from the device, so
					// UpdateCurrentActonGrating shows the values actually stored.
					gratingsVMParam.Value.UpdateGrating(grating);
					UpdateCurrentActonGrating();
					// Forces WPF to re-evaluate CanExecute, since ValuesChanged changes without
					// raising command notifications.
					System.Windows.Input.CommandManager.InvalidateRequerySuggested();
					aSuccess = true;
				}
				catch (System.ServiceModel.FaultException<WritingActonGratingValuesFailedException> exception)
				{
					DialogHelper.ShowWarning(exception.Detail.Message, "Writing Grating Values failed");
				}

			});

			if (aSuccess)
			{
				OnMoveToGratingAndDesiredWavelength?.Invoke(aGrating.GratingNumber);
			}
		}

		private async void startActonCheckMeasurement()
		{
			VM.CheckRunning = true;
			// The source is created before the task starts, so the cancel command is enabled for
			// the whole run.
			cts = new CancellationTokenSource();
			runningTask = startActonCheckMeasurementAsync(cts.Token);
			try
			{
                VM.ProgressString = "Starting ...";
				await runningTask;
                VM.ProgressString = "Successfully Finished.";
            }
			catch (OperationCanceledException)
			{
                VM.ProgressString = "Cancelled";
            }
			catch (SpectrumEvaluationException e)
			{
                VM.ProgressString = "Error: " + e.Message;
			}
			finally
			{
				VM.CheckRunning = false;
				// Nulling cts and runningTask re-enables the start command and disables cancel.
				cts.Dispose();
				cts = null;
				runningTask = null;
				System.Windows.Input.CommandManager.InvalidateRequerySuggested();
			}
		}

		private async Task startActonCheckMeasurementAsync(CancellationToken ct)
		{
			if (gratingsVMParam.Value == null)
				throw new Exception("gratingsVMParam.Value == null");
			if (gratingsVMParam.Value.CalibrationGroup.Value == null)
				throw new Exception("gratingsVMParam.Value.CalibrationGroup.Value == null");

			var currentGrating = gratingsVMParam.Value.Grating;
			var calibrationGroup = gratingsVMParam.Value.CalibrationGroup.Value;

			Action<CalibrationProgress> aProgressHandler = (progress) =>
			{
				var centerWL = ((CalibrationSpectrumActon)progress.CalibrationSpectrum).SpectrographPosition.CenterWavelength.Value;
				// Example: index 2 of 10, centre 532 nm and 1.5 s give "Spectrum 2 of 10 - Center
				// Wavelength: 532.000 nm - Int. Time: 1.500s".
				VM.ProgressString = $"Spectrum {progress.CurrentSpectrumIndex} of {progress.TotalNumSpectra}" + " - Center Wavelength: " + centerWL.ToStringInvariant("F3") + " nm - Int. Time: " + progress.CalibrationSpectrum.IntegrationTime.TotalSeconds.ToStringInvariant("F3") + "s";
				var lastSpectrum = progress.CalibrationSpectrum.CCDSpectrum.CCDCounts.ToArray();
				var wavelengths = progress.CalibrationSpectrum.CCDSpectrum.Wavelengths.ToArray();

				VM.LastSpectrum.Spectrum = new SpectrumWithCaption("Last Spectrum", lastSpectrum, wavelengths);
			};


			// Builds the pixel-to-distance converter from the CCD chip's pixel counts and pixel
			// sizes, so emission-line centre positions match the connected sensor.
			IOpticalRangeToPixelConversion conv = new CCDChip_PixelToDistanceConverter(new CCDPixelsInfos(ccdClient.SensorInfo.PixelsX, ccdClient.SensorInfo.PixelsY, ccdClient.SensorInfo.PixelSizeX_um, ccdClient.SensorInfo.PixelSizeY_um));

			var emissionLineCenterPositions = await CalibrationSpectraCollector.GetEmissionLinesAtCenterPositions(currentGrating, calibrationGroup, spectrographProxy, conv);
			var getSpectrumWithTimeHandler = new GetSpectrumForCalibrationFromCCDClient(ccdClient);
			// The integration time is tuned toward the optimal count level, bounded by the maximum
			// count level and a 15 s limit.
			var integrationTimeOptimizer = new OptimizeIntegrationTimeForOptimalPeakHeight(TimeSpan.FromSeconds(15), (float)calibrationParameters.AutoIntensityOptimalCCDCts, (float)calibrationParameters.AutoIntensityMaxCCDCts);
			ISpectrumAccumulationStrategy accumulation = new RemoveCosmicsFromSpectraThenAccumulate();
			// Each spectrum comes from the CCD client, has cosmics removed and is accumulated. The
			// provider adjusts integration time through the optimizer.
			var spectrumProvider = new SpectrumProviderWithIntegrationTimeOptimizer(getSpectrumWithTimeHandler.GetSpectrumWithTime, 3, accumulation, null, integrationTimeOptimizer);
			// The token is passed only here, so cancelling stops the check during spectrum
			// collection. No result is added after a cancel.
			var peakPositions = await CalibrationSpectraCollector.MoveCalibrationLinesToCenter(spectrographProxy, currentGrating.GratingNumber, emissionLineCenterPositions, spectrumProvider, (int)calibrationParameters.AutoIntensityMaxCCDCts, ct, aProgressHandler);

			// The result stores the VM values, which match the device because a check starts only
			// when ValuesChanged is false.
			var checkResult = new ActonOnAxisCheckResult(peakPositions, VM.Offset.Value, VM.GAdjust.Value);

			addCheckResult(checkResult);
			copyCheckResultToClipboard(checkResult);
		}

		private void addCheckResult(ActonOnAxisCheckResult aCheckResult)
		{
			ActonCheckResultVM result = createVMFromResult(aCheckResult);

			// Builds a new list instead of mutating the old one. The ResultList setter compares
			// references, so only a new instance raises the change. The newest result goes first.
			var newList = VM.ResultList.ToList();
			newList.Insert(0, result);
			VM.ResultList = newList;
		}

		private static ActonCheckResultVM createVMFromResult(ActonOnAxisCheckResult aCheckResult)
		{
			ActonCheckResultVM result = new ActonCheckResultVM();

			result.Info =
				"Offset: "          + aCheckResult.OffsetValue.ToString()  + 
				"\nGAdjust: "        + aCheckResult.GAdjustValue.ToString() + 
				"\n\nRegression:\n - First: " + aCheckResult.RegressionLineFirstValue.ToStringInvariant("F3") + 
                "\n - Last: "                + aCheckResult.RegressionLineLastValue.ToStringInvariant("F3")  +
				"\n - Avg: "                 + aCheckResult.RegressionLineAverage.ToStringInvariant("F3")    +
				"\n - Diff: "                + aCheckResult.RegressionLineLastMinusFirst.ToStringInvariant("F3");

			// Wavelengths become doubles and the per-line values become floats, the element types
			// SpectrumWithCaption takes.
			double[] wavelengths = aCheckResult.Wavelengths.Select(x => (double)x).ToArray();
			var errors =           aCheckResult.PeakPositionErrors.Select(x => (float)x).ToArray();
			var regressionLine =   aCheckResult.RegressionLine    .Select(x => (float)x).ToArray();

			result.RamanDataErrors     .Spectrum = new SpectrumWithCaption("Errors"    , errors       , wavelengths);
			result.RamanDataRegression .Spectrum = new SpectrumWithCaption("Regression", regressionLine, wavelengths);

			return result;
		}

		private void copyCheckResultToClipboard(ActonOnAxisCheckResult aCheckResult)
		{
			var currentCulture = System.Globalization.CultureInfo.CurrentCulture;
			// With invariant culture, string.Join formats numbers with '.' decimals whatever the
			// user's locale.
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

			string delimiter = "\t";

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine(string.Join(delimiter, new object[] { "Grating Offset", aCheckResult.OffsetValue }));
			sb.AppendLine(string.Join(delimiter, new object[] { "Grating GAdjust", aCheckResult.GAdjustValue }));
			sb.AppendLine();
				
			sb.AppendLine(string.Join(delimiter, new string[]{"Wavelength [nm]", "Found Peak Pos [Pixel]", "Peak Pos Error [Pixel]", "Error Regression [Pixel]" }));
			// FoundPeakPositions, PeakPositionErrors and RegressionLine are indexed up to
			// Wavelengths.Count, so each must have at least that many entries.
			for(int i=0; i<aCheckResult.Wavelengths.Count; i++)
			{
				sb.AppendLine(string.Join(delimiter, new object[] { aCheckResult.Wavelengths[i], aCheckResult.FoundPeakPositions[i], aCheckResult.PeakPositionErrors[i], aCheckResult.RegressionLine[i] }));
			}
			sb.AppendLine();

			sb.AppendLine(string.Join(delimiter, new object[] { "Regression Line First Value", aCheckResult.RegressionLineFirstValue }));
			sb.AppendLine(string.Join(delimiter, new object[] { "Regression Line Last Value", aCheckResult.RegressionLineLastValue }));
			sb.AppendLine(string.Join(delimiter, new object[] { "Regression Line Last minus First", aCheckResult.RegressionLineLastMinusFirst }));
			sb.AppendLine(string.Join(delimiter, new object[] { "Regression Line Average", aCheckResult.RegressionLineAverage }));

			try
			{
				System.Windows.Clipboard.SetText(sb.ToString());
			}
			catch (System.Runtime.InteropServices.ExternalException)
			{
				// The clipboard may be locked by another application; the result stays in the list.
			}
			finally
			{
				// Restored in a finally block, so the thread never keeps the invariant culture.
				System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
			}
		}
	}
}
