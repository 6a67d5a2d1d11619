/*
 * Runs a focus check on one grating or on all gratings. For each grating that has a calibration
 * group, it measures emission line peak widths at the grating's center positions. It plots those
 * widths against wavelength, adds a dashed typical-width curve when every line has one, and
 * inserts the result into the view model. The start command builds the grating list, creates the
 * cancellation source and awaits the measurement task; cancel and stop signal that source. The
 * fields cts and runningTask are shared state: cts being null decides which command is enabled,
 * and the finally block clears both when a run ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;
using ElvoTra.CCDService.Contracts;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;
using ElvoTra.SpectrumEvaluation;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    class UHTSFocusCheck
    {
        private readonly ISpectrographCalibration spectrographProxy;
        private readonly CCDClient ccdClient;
        private readonly ListParameter<GratingAndGroupVM> gratingsVMParam;
        private readonly UHTSInfo calibrationParameters;

        /// <summary>
        /// Snapshot of a grating and its selected calibration group, taken when the check starts.
        /// </summary>
        private class GratingWithCalibrationGroup
        {
            public readonly Grating Grating;
            public readonly CalibrationGroup CalibrationGroup;

            public GratingWithCalibrationGroup(Grating grating, CalibrationGroup calibrationGroup)
            {
                this.Grating = grating;
                this.CalibrationGroup = calibrationGroup;
            }
        }

        public UHTSFocusCheckVM VM { get; } = new UHTSFocusCheckVM();

        /// <summary>
        /// Non-null only while a check is running; the can-execute predicates of the start and
        /// cancel commands read it.
        /// </summary>
        CancellationTokenSource cts;
        Task runningTask;

        public UHTSFocusCheck(ISpectrographCalibration aSpectrographProxy,
            CCDClient aCCDClient,
            string aSpectrographType,
            ListParameter<GratingAndGroupVM> aGratingsVMParam)
        {
            spectrographProxy = aSpectrographProxy;
            ccdClient = aCCDClient;
            gratingsVMParam = aGratingsVMParam;
            // The cast requires the info loaded for this spectrograph type to be UHTSInfo,
            // otherwise the constructor throws InvalidCastException.
            calibrationParameters = (UHTSInfo)SpectrographInfoBase.LoadSpectrographInfoFromCSVOrThrow(aSpectrographType);

            // Start is enabled only when no cancellation source exists and cancel only when one
            // does, so the two commands never are enabled together.
            VM.StartCheckMeasurementCommand = new ActionCommand(
                () => startUHTSFocusCheckMeasurement(),
                () => cts == null);

            VM.CancelCommand = new ActionCommand(
                () => cts.Cancel(),
                () => cts != null
                );
        }

        /// <summary>
        /// Stops the measurement while showing progress
        /// </summary>
        public void StopMeasurementShowProgress()
        {
            // Does nothing when no check is running; otherwise it cancels and then awaits the
            // running task inside a progress display, so the call returns only after the
            // measurement has stopped.
            if (cts != null && runningTask != null)
            {
                ProgressHelper.ShowCatchOCE("Stopping Measurement", async _ =>
                {
                    cts.Cancel();
                    await runningTask;
                });
            }
        }

        /// <summary>
        /// Only OperationCanceledException and SpectrumEvaluationException become a progress
        /// message, but the finally block resets the state for any exception.
        /// </summary>
        private async void startUHTSFocusCheckMeasurement()
        {
            //collect gratings to check
            var gratingsWithCalibrationGroup = getGratingsWithCalibrationGroup();
            // When no grating has a calibration group, a warning has already been shown for each
            // one, and the method returns with cts still null, so start stays enabled.
            if (gratingsWithCalibrationGroup.Any() == false)
                return;

            VM.CheckRunning = true;

            cts = new CancellationTokenSource();
            // Stored in a field so StopMeasurementShowProgress can await the same task.
            runningTask = startUHTSFocusCheckAsync(gratingsWithCalibrationGroup, cts.Token);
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
            catch (ElvoTra.SpectrumEvaluation.SpectrumEvaluationException e)
            {
                VM.ProgressString = "Error: " + e.Message;
            }
            finally
            {
                VM.CheckRunning = false;
                cts.Dispose();
                cts = null;
                runningTask = null;
                // Forces WPF to re-evaluate CanExecute, because cts changed without user input and
                // the command buttons would otherwise keep a stale enabled state.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// With UseAllGratings set, every possible grating is considered; otherwise only the
        /// selected one, which must not be null. Gratings without a calibration group are skipped
        /// with a warning, so the returned list can be empty.
        /// </summary>
        private List<GratingWithCalibrationGroup> getGratingsWithCalibrationGroup()
        {
            var gratingsWithCalibrationGroup = new List<GratingWithCalibrationGroup>();
            if (VM.UseAllGratings)
            {
                foreach (var gratingVM in gratingsVMParam.PossibleValueObjects)
                {
                    addIfCalibrationGroupSelectedOrShowWarning(gratingsWithCalibrationGroup, gratingVM);
                }
            }
            else
            {
                if (gratingsVMParam.Value == null)
                    throw new Exception("gratingsVMParam.Value == null");
                addIfCalibrationGroupSelectedOrShowWarning(gratingsWithCalibrationGroup, gratingsVMParam.Value);
            }
            return gratingsWithCalibrationGroup;
        }

        private static void addIfCalibrationGroupSelectedOrShowWarning(List<GratingWithCalibrationGroup> aGratingsWithCalibGroup, GratingAndGroupVM aGratingVM)
        {
            if (aGratingVM.CalibrationGroup.Value == null)
            {
                DialogHelper.ShowWarning($"Can't use grating \"{aGratingVM.Grating.DisplayName}\" because no Calibration Group exists", "ElvoTra Warning");
            }
            else
            {
                var calibGroupItem = new GratingWithCalibrationGroup(aGratingVM.Grating, aGratingVM.CalibrationGroup.Value);
                aGratingsWithCalibGroup.Add(calibGroupItem);
            }
        }

        private async Task startUHTSFocusCheckAsync(IEnumerable<GratingWithCalibrationGroup> aGratings, CancellationToken ct)
        {
            // Remembered so the grating can be driven back after the loop.
            var PositionBeforeFocusCheck = await spectrographProxy.GetCurrentPosition();

            //get background spectrum
            float[] backgroundSpectrum = await ccdClient.GetBackgroundSpectrum_WhenCCDisInGaAs_OrNull(ct, 100);

            var totalGratings = aGratings.Count();
            // Captured by the progress handler; it is one-based and incremented after each
            // grating's measurement, so the progress text names the grating being measured.
            var currentGrating = 1;

            Action<CalibrationProgress> aProgressHandler = delegate (CalibrationProgress progress)
            {
                // The cast requires every progress spectrum to be a CalibrationSpectrumUHTS.
                var centerWl = ((CalibrationSpectrumUHTS)progress.CalibrationSpectrum).SpectrographPosition.CenterWavelength.Value;
                VM.ProgressString = $"Grating {currentGrating} - Spectrum {progress.CurrentSpectrumIndex} of {progress.TotalNumSpectra}" +
                    $" - Center Wavelength: {centerWl.ToStringInvariant("F3")} nm" +
                    $" - Int. Time: {progress.CalibrationSpectrum.IntegrationTime.TotalSeconds.ToStringInvariant("F3")}s";
                var measuredSpectrum = progress.CalibrationSpectrum.CCDSpectrum.CCDCounts.ToArray();
                var wl = progress.CalibrationSpectrum.CCDSpectrum.Wavelengths.ToArray();
                VM.LastSpectrum.Spectrum = new SpectrumWithCaption("Last Spectrum", measuredSpectrum, wl);
            };

            //prepare parameters for spectrum provider
            var ccdPixelInfo = new CCDPixelsInfos(ccdClient.SensorInfo.PixelsX, ccdClient.SensorInfo.PixelsY,
                ccdClient.SensorInfo.PixelSizeX_um, ccdClient.SensorInfo.PixelSizeY_um);
            var ccdPixelConverter = new CCDChip_PixelToDistanceConverter(ccdPixelInfo);
            var getSpectrum = new GetSpectrumForCalibrationFromCCDClient(ccdClient);
            // Integration time is tuned toward the configured optimal CCD counts and bounded by
            // the configured maximum counts.
            var optimizeIntegrationAlgorithm = new OptimizeIntegrationTimeForOptimalPeakHeight(
                TimeSpan.FromSeconds(15),
                (float)calibrationParameters.AutoIntensityOptimalCCDCts,
                (float)calibrationParameters.AutoIntensityMaxCCDCts);
            var accumulationMethod = new RemoveCosmicsFromSpectraThenAccumulate();

            // One provider instance, with the same background spectrum, is reused for every
            // grating.
            var SpectrumProvider = new SpectrumProviderWithIntegrationTimeOptimizer(
                getSpectrum.GetSpectrumWithTime, 3, accumulationMethod, backgroundSpectrum, optimizeIntegrationAlgorithm);

            // All gratings go into a single result entry as separate series, so they share one
            // graph.
            UHTSFocusCheckResultVM aResult = new UHTSFocusCheckResultVM();

            var aIndex = 0;
            foreach (var aGrating in aGratings)
            {
                //get emission lines at grating center positions
                var emission_lines = await CalibrationSpectraCollector.GetEmissionLinesAtCenterPositions(
                    aGrating.Grating,
                    aGrating.CalibrationGroup,
                    spectrographProxy,
                    ccdPixelConverter);

                //measure emission lines at grating center positions
                var peakWidthsAtCenter = await CalibrationSpectraCollector.GetEmissionLineWidthsAtCenter(
                    spectrographProxy,
                    aGrating.Grating.GratingNumber,
                    emission_lines,
                    SpectrumProvider,
                    calibrationParameters.AutoIntensityMaxCCDCts,
                    ct,
                    aProgressHandler);

                currentGrating++;

                //add result
                var color = GraphColors.GetGraphColor(aIndex);
                var seriesName = $"Grating {aGrating.Grating.DisplayName}";
                // X values are the line wavelengths and Y values are the measured widths converted
                // to float, in the same order.
                var wlArray = peakWidthsAtCenter.Select(x => x.Key.Wavelength.Value).ToArray();
                var valueArray = peakWidthsAtCenter.Select(x => MathBasics.SafeDoubleToFloat(x.Value)).ToArray();
                var datSpectrum = new DisplaySpectrum
                {
                    LineColor = color,
                    Spectrum = new SpectrumWithCaption(seriesName, valueArray, wlArray)
                };
                aResult.GraphViewerVM.DataSeriesList.Add(datSpectrum);

                // The typical curve is drawn only if every line has a typical width; one missing
                // value suppresses the whole curve for that grating. An empty width list passes
                // this check and adds an empty curve.
                if (peakWidthsAtCenter.All(x => x.Key is EmissionLineInfoUHTS uhti && uhti.TypicalPeakWidthUM != null))
                {
                    Color typicalColor = ColorHelper.ColorWithAlpha(color, 0.6);
                    var typicalwlArray = peakWidthsAtCenter.Select(x => x.Key.Wavelength.Value).ToArray();
                    // Dividing the typical width in micrometers by the pixel width in micrometers
                    // gives pixels, matching the measured series; for example, 30 µm on 15 µm
                    // pixels plots as 2.
                    var typicalValueArray = peakWidthsAtCenter.Select(x => ((EmissionLineInfoUHTS)x.Key).TypicalPeakWidthUM.Value / ccdPixelInfo.PixelWidth_um).ToArray();
                    var datTypical = new DisplaySpectrum
                    {
                        LineColor = typicalColor,
                        StrokeDashArray = new double[] { 5, 5 },
                        Spectrum = new SpectrumWithCaption(seriesName + " (Typical)", typicalValueArray, typicalwlArray)
                    };
                    aResult.GraphViewerVM.DataSeriesList.Add(datTypical);
                }

                aIndex++;
            }

            //drive grating to initial position
            await spectrographProxy.MoveGratingToPosition(PositionBeforeFocusCheck.Grating.GratingNumber, PositionBeforeFocusCheck.SpectrographPosition.CenterWavelength);

            // The newest result goes at the top of the list.
            VM.ResultList.Insert(0, aResult);
        }
    }
}
