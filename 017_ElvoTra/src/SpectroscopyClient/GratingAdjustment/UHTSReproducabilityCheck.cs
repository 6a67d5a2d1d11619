/*
 * Runs a grating reproducibility check. It reads the current grating and works out center
 * wavelengths that put one emission line at a set of pixel positions. It then moves the grating
 * through that list forward and backward three times while a continuous CCD acquisition runs, and
 * grabs spectra at each stop. Each stop's spectra are summed, the line's sub-pixel peak is found,
 * and its offset from the expected pixel is paired with the stepper position. The results go to
 * the clipboard as a tab-separated table and to the view model as a new graph. Start and stop
 * share cts and runningTask, and a non-null cts marks a run in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;
using ElvoTra.CCDService.Contracts.Configuration;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;
using ElvoTra.SpectrumEvaluation;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
	public class UHTSReproducabilityCheck
	{
		private ISpectrographCalibration spectrograph;
		private CCDClient ccdClient;
		private readonly Func<EmissionLineInfoUHTS> getEmissionLineInfo;

		public UHTSReproducabilityVM VM { get; } = new UHTSReproducabilityVM();

		public UHTSReproducabilityCheck(ISpectrographCalibration aSpectrographProxy, CCDClient aCCDClient, Func<EmissionLineInfoUHTS> getEmissionLineInfoCB)
		{
			spectrograph = aSpectrographProxy;
			ccdClient = aCCDClient;

			// Start is enabled only while no run exists and Stop only while one does; the requery
			// in the finally of startReproducabilityCheck refreshes both.
			VM.StartReproducabilityCheckCommand = new ActionCommand(startReproducabilityCheck, () => cts == null);
			VM.StopReproducabilityCheckCommand = new ActionCommand(StopMeasurementShowProgress, () => cts != null);
			getEmissionLineInfo = getEmissionLineInfoCB;
		}

		/// <summary>
		/// Does nothing when no run is active. Awaiting runningTask keeps the progress display open
		/// until the move loop has ended and its finally has stopped the acquisition.
		/// </summary>
		public void StopMeasurementShowProgress()
		{
			if (cts != null && runningTask != null)
			{
				VM.ProgressString = "Stopping";
				ProgressHelper.ShowCatchOCE("Stopping Measurement", async _ =>
				{
					cts.Cancel();
					await runningTask;
				});
			}
		}

		private CancellationTokenSource cts;
		private Task<List<ReproducabilityCheckData>> runningTask;

		/// <summary>
		/// On cancellation the collected data is dropped without evaluation. The finally clears the
		/// shared state and requeries the commands so Start becomes usable again.
		/// </summary>
		private async void startReproducabilityCheck()
		{
			cts = new CancellationTokenSource();
			try
			{
				VM.ProgressString = "Preparing";
				// The task is stored before awaiting so that StopMeasurementShowProgress can await
				// the same run.
				runningTask = doReproducabilityTest(cts.Token);
				var result = await runningTask;
				evaluateReproducabilityData(result);
			}
			catch (OperationCanceledException)
			{
			}
			finally
			{
				cts.Dispose();
				cts = null;
				runningTask = null;

				VM.ProgressString = "";
				CommandManager.InvalidateRequerySuggested();
			}
		}

		private async Task<List<ReproducabilityCheckData>> doReproducabilityTest(CancellationToken ct)
		{
			var emissionLineInfo = getEmissionLineInfo();
			var integrationTime = TimeSpan.FromSeconds(VM.IntegrationTime.Value);

			var gratingPosition = await spectrograph.GetCurrentPosition();
			var allPixelPositions = CalibrationPositionsOnCCDChip.GetPixelPositionsForCalibration(26, 0, ccdClient.SensorInfo.PixelsX);
			var pixelInfo = new CCDPixelsInfos(ccdClient.SensorInfo.PixelsX, ccdClient.SensorInfo.PixelsY, ccdClient.SensorInfo.PixelSizeX_um, ccdClient.SensorInfo.PixelSizeY_um);
			// The converter is centred on the middle pixel, e.g. 2048 pixels wide gives 1024.
			var calibrationPositions = await CenterWavelengthForEmissionLineAtPixel.GetCalibrationPositions(allPixelPositions, new EmissionLineInfoUHTS[] { emissionLineInfo }, gratingPosition.Grating, spectrograph, new CCDChip_PixelToDistanceConverter(pixelInfo, ccdClient.SensorInfo.PixelsX / 2));
			// With positions A,B,C this gives A,B,C,C,B,A,A,B,C,C,B,A,A,B,C,C,B,A, which is 18
			// moves. Each turnaround repeats the end position, so that step has zero travel. The
			// Concat chain is a deferred LINQ query, so the Count() in the progress text
			// enumerates it again.
			var positionsBackAndForth = calibrationPositions.Concat(calibrationPositions.Reverse()).Concat(calibrationPositions).Concat(calibrationPositions.Reverse()).Concat(calibrationPositions).Concat(calibrationPositions.Reverse());

			var daq = new DataAcquisitionStrategy_GetSpectraFromRunningAcquisition(null);
			var spectraAcqSettings = ccdClient.GetSettingsForTask(CCDTask.ContinuousSpectrum).WithIntegrationTime(integrationTime);

			// The acquisition is started before the try so that the finally below always stops it
			// once it is running.
			await ccdClient.StartAcquisition(spectraAcqSettings, new SpectralDataAvailable(daq.ProcessSpectralData));

			GratingPosition previousPosition = null;
			var dataList = new List<ReproducabilityCheckData>();
			int progressCnt = 0;
			try
			{
				foreach (var lineInfo in positionsBackAndForth)
				{
					var currentPos = await spectrograph.MoveGratingToPosition(GratingNr.CurrentGrating, lineInfo.CenterWavelength);
					await Task.Delay(200, ct);
					var spectraData = await daq.GetSpectralData(3, 3);
					// For the first stop previousPosition is null, so the previous position passed
					// is null.
					dataList.Add(new ReproducabilityCheckData((UHTSSpectrographPosition)currentPos.SpectrographPosition, (UHTSSpectrographPosition)previousPosition?.SpectrographPosition, lineInfo, spectraData.Data));

					previousPosition = currentPos;
					// Cancellation is checked after the stop is recorded, but the thrown exception
					// discards the whole list.
					ct.ThrowIfCancellationRequested();
					progressCnt++;
					VM.ProgressString = $"Position {progressCnt} of {positionsBackAndForth.Count()}";
				}
			}
			finally
			{
				await ccdClient.StopAcquisition();
			}

			return dataList;
		}

		/// <summary>
		/// Entries without a peak result are left out of both the table and the graph.
		/// </summary>
		private void evaluateReproducabilityData(List<ReproducabilityCheckData> data)
		{
			const string separatorString = "\t";
			var dataStringBuilder = new StringBuilder();
			dataStringBuilder.AppendLine(string.Join(separatorString, "Step Pos", "Step MOD 10000", "Step Travel", "Wanted CWL", "Actual CWL", "Expected Peak Pos", "Detected Peak Pos", "Peak Pos Diff"));

			List<double> steps = new List<double>();
			List<float> positionDeviations = new List<float>();
			foreach (var item in data)
			{
				var evaluationResult = evaluateSingleCheckData(item);

				if (evaluationResult.PeakResult != null)
				{
					// Step Travel is current minus previous stepper position, e.g. 52000 - 50000 =
					// 2000, with Step MOD 10000 also 2000. It stays empty for the first row, where
					// the previous position is null.
					dataStringBuilder.AppendLine(string.Join(separatorString,
						evaluationResult.Data.CurrentPosition.StepperPosition,
						evaluationResult.Data.CurrentPosition.StepperPosition % 10000,
						evaluationResult.Data.CurrentPosition.StepperPosition - evaluationResult.Data.PreviousPosition?.StepperPosition,
						evaluationResult.Data.EmissionLineInfo.CenterWavelength.Value.ToStringInvariant(),
						evaluationResult.Data.CurrentPosition.CenterWavelength.Value.ToStringInvariant(),
						evaluationResult.Data.EmissionLineInfo.LineAtPixel.ToStringInvariant(),
						evaluationResult.PeakResult.SubPixelPeakPosition.ToStringInvariant(),
						(evaluationResult.PeakResult.SubPixelPeakPosition - evaluationResult.Data.EmissionLineInfo.LineAtPixel).ToStringInvariant()));

					steps.Add(evaluationResult.Data.CurrentPosition.StepperPosition);
					// Deviation is detected minus expected pixel, e.g. 1023.4 - 1024 = -0.6.
					positionDeviations.Add((evaluationResult.PeakResult.SubPixelPeakPosition - evaluationResult.Data.EmissionLineInfo.LineAtPixel).SafeDoubleToFloat());
				}
			}
			// The caption comes from the first entry because every entry carries the single
			// emission line from getEmissionLineInfo.
			var caption = data.First().EmissionLineInfo.EmissionLine.Wavelength.Value.ToStringInvariant("f3") + " on " + $"{data.First().EmissionLineInfo.Grating.Value} 1/mm";
			updateVMGraphList(caption, steps.ToArray(), positionDeviations.ToArray());

			ClipboardHelper.SetTextOrShowException(dataStringBuilder.ToString());
		}

		/// <summary>
		/// Each evaluated run adds a new result entry, and earlier results stay in ResultList.
		/// </summary>
		private void updateVMGraphList(string caption, double[] steps, float[] deviations)
		{
			var resultVM = new UHTSReproducabilityResultVM();
			var displaySpectrum = new DisplaySpectrum();

			displaySpectrum.Spectrum = new SpectrumWithCaption(caption, deviations, steps);
			resultVM.GraphViewerVM.DataSeriesList.Add(displaySpectrum);
			VM.ResultList.Add(resultVM);
		}

		private ReproducabilityCheckEvaluationResult evaluateSingleCheckData(ReproducabilityCheckData data)
		{
			// All spectra captured at one stop are summed into a single float spectrum before the
			// peak search.
			var spectra = SpectrumEvaluationFunctions.AccumulateSpectra(data.Spectra.Select(x => x.SpectralDataPoints.Select(y => (float)y)), true);

			var relevantPixelRange = data.EmissionLineInfo.PeakSearchRange_Pixels;

			// The peak is searched only when the expected pixel lies strictly inside the chip.
			// With 2048 pixels that is 1 to 2046; otherwise the result has no peak and the entry
			// is skipped.
			if (data.EmissionLineInfo.LineAtPixel > 0 && data.EmissionLineInfo.LineAtPixel < ccdClient.SensorInfo.PixelsX - 1)
			{
				var peakResult = SpectrumEvaluationFunctions.CalculatePeak(spectra, relevantPixelRange, SpectrumEvaluationFunctions.LocalNoiseCalculator_MedianNoiseOverCompleteSpectrum);
				return new ReproducabilityCheckEvaluationResult(data, peakResult);
			}
			return new ReproducabilityCheckEvaluationResult(data, null);
		}
	}

	public class UHTSReproducabilityVM : VMBase
	{
		public ObservableCollection<UHTSReproducabilityResultVM> ResultList { get; } = new ObservableCollection<UHTSReproducabilityResultVM>();
		public ActionCommand StartReproducabilityCheckCommand { get; set; }

		public ActionCommand StopReproducabilityCheckCommand { get; set; }

		private string progressString = "";

		/// <summary>
		/// Change notification is raised only when the text actually changes.
		/// </summary>
		public string ProgressString
		{
			get => progressString; set
			{
				if (progressString != value)
				{
					progressString = value;
					PropChanged(nameof(ProgressString));
				}
			}
		}
		/// <summary>
		/// The value is read as seconds once, at the start of each run.
		/// </summary>
		public FloatParameter IntegrationTime { get; } = new FloatParameter("Integration Time [s]", 0f, 15f, 0.1f);
	}

	public class UHTSReproducabilityResultVM : VMBase
	{
		public GraphViewerVM GraphViewerVM { get; } = new GraphViewerVM();

		public UHTSReproducabilityResultVM()
		{
			GraphViewerVM.XAxisTitle = "UHTS Step Position";
			GraphViewerVM.YAxisTitle = "Peak Deviation [Pixel]";
		}
	}

	public class WavelengthVM : VMBase
	{
		public readonly double Wavelength;

		public WavelengthVM(double aWavelength)
		{
			Wavelength = aWavelength;
			// The display name has two decimals, e.g. 253.6521 becomes "253.65".
			DisplayName = Wavelength.ToStringInvariant("F2");
		}

		public string DisplayName { get; }

		private bool isHighlighted = false;

		/// <summary>
		/// Change notification is raised only on a real change of the flag.
		/// </summary>
		public bool IsHighlighted
		{
			get => isHighlighted; set
			{
				if (isHighlighted != value)
				{
					isHighlighted = value;
					PropChanged(nameof(IsHighlighted));
				}
			}
		}
	}
}
