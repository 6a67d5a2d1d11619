/*
 * Drives particle spectrum measurement for the UI. It holds the particle list and the results
 * gathered so far, and builds the measurement view model with start and cancel commands.
 * StartMeasurement asks the user where to begin and trims the results to match. It then checks the
 * scan table mode, the sequencer and the space around the objective, sorts the remaining particles
 * and hands them to MeasurementWithState. Each spectrum arrives through OnSpectrumMeasured and is
 * appended on the UI dispatcher. Initialize must supply a particle list first; without one, a
 * start measures nothing. AttachSpectraToParticles later copies the finished results onto the
 * particles.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.Base.UI.UserQueries;
using ElvoTra.COM.Positioner;
using ElvoTra.COM.ScanTable;
using ElvoTra.COM.Sequencer;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Measurement.PositionListSort;
using ElvoTra.ParticleScout.Measurement.VM;
using ElvoTra.Base.Persistence;
using System.IO;

namespace ElvoTra.ParticleScout.Measurement
{
    public class MeasurementModel
    {
        private readonly Configuration configuration;
        private readonly IScanTable scanTableOrNull;
        private readonly MeasurementVM measurementVM;
        private readonly IActiveSequencer activeSequencer;
        private List<Particle> particleList;
        private readonly IAppEnableDisable applicationEnableDisable;
        private readonly MeasurementWithState measurementWithState;
        private readonly IGlobalPositionXYMover positioner;
        /// <summary>
        /// Non-null only during a run, so the cancel command uses a null-conditional call.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Results are kept in the order they were measured, which follows the chosen sort strategy
        /// rather than particleList order.
        /// </summary>
        private List<ParticleAndResult> currentResults = new List<ParticleAndResult>();

        public MeasurementModel(SpectrumMeasurementDependencies spectrumMeasurementDependencies, IScanTable aScanTableOrNull, IActiveSequencer aActiveSequencer, IAppEnableDisable aApplicationEnableDisable, Configuration aConfiguration, SyvoLiaComponentsVM aElvoTraControlComponentsVM, MoveToPosition aMoveToPosition)
        {
            this.configuration = aConfiguration;
            this.applicationEnableDisable = aApplicationEnableDisable;
            positioner = spectrumMeasurementDependencies.Positioner;
            scanTableOrNull = aScanTableOrNull;
            activeSequencer = aActiveSequencer;
            measurementWithState = new MeasurementWithState(spectrumMeasurementDependencies, configuration.CRRConfiguration);
            measurementWithState.OnSpectrumMeasured += measurementWithState_OnSpectrumMeasured;
            measurementVM = new MeasurementVM(configuration);
            measurementVM.ComponentsVM = aElvoTraControlComponentsVM;
            measurementVM.MeasurementZStepperSettingsVM = new MeasurementZStepperSettingsVM(configuration.SpectrumMeasurementSettings, isFeatureManualTrueSurfaceAvailable());
            measurementVM.SpectrumProcessingVM = new SpectrumProcessingVM(configuration.CRRConfiguration);
            // Whether the commands can run depends on MeasurementRunning.
            // CommandManager.InvalidateRequerySuggested in StartMeasurement's finally block makes
            // the UI query that state again.
            measurementVM.StartMeasurementCommand = new ActionCommand(async () => { await StartMeasurement(measurementVM.SortListStrategy.Value); }, () => !measurementWithState.MeasurementRunning);
            measurementVM.CancelMeasurementCommand = new ActionCommand(() => { cts?.Cancel(); }, () => measurementWithState.MeasurementRunning);
            MoveToPosition = aMoveToPosition;
        }

        public MoveToPosition MoveToPosition { get; }

        public event Action OnProjectChanged;

        public void Initialize(List<Particle> aParticleList)
        {
            Logger.LogWithCall();
            this.particleList = aParticleList;
            updateMeasurementVM();
        }

        public void CleanUp()
        {
            // With a null list, later starts return at once from
            // getParticlesToMeasureAndPrepareResults.
            particleList = null;
            currentResults.Clear();
            updateMeasurementVM();
        }

        public MeasurementVM GetVM()
        {
            return measurementVM;
        }

        public bool CanAttachSpectraToParticles()
        {
            return (!measurementWithState.MeasurementRunning && currentResults.Any(x => x.SpectrumOrNull != null));
        }

        public bool AttachSpectraToParticles()
        {
            Logger.LogWithCall(currentResults.Count + " Results");
            // The check covers every result, including results whose spectrum is null, even though
            // those never replace anything.
            if(currentResults.Any(x => x.Particle.HasSpectrum))
            {
                if(DialogHelper.ShowOKCancel("Overwrite existing Spectra and Material?", "ElvoTra Question", ElvoTraDialogIcon.Question, ElvoTraDialogResult.OK).IsNoOrCancel())
                {
                    return false;
                }
            }

            // Results without a spectrum are skipped, so those particles keep whatever spectrum
            // they had.
            currentResults.Where(x => x.SpectrumOrNull != null).ForEach(x =>
            {
                x.Particle.SetSpectrum(x.SpectrumOrNull);

                // keep single particle focus z position
                var prop = x.Particle.Properties.GetPropertyOrNull(DefinedPropertyDescriptions.FocusZPosition);
                // The old property is deleted before the add so each particle carries one focus Z
                // value, taken from the position where the spectrum was measured.
                if(prop != null) { x.Particle.Properties.DeleteProperty(prop); }
                x.Particle.Properties.Add(DefinedPropertyDescriptions.FocusZPosition, x.Position.Z);
            });

            return true;
        }

        private void updateMeasurementVM()
        {
            var numberOfParticles = (particleList != null ? particleList.Count : 0);
            // The VM receives a copy, so later appends to currentResults do not change the list it
            // shows until the next update.
            measurementVM.SetResults(currentResults.ToList(), numberOfParticles);
        }

        public async Task StartMeasurement(SortListStrategy sortListStrategy)
        {
            Logger.LogWithCall();
            // This may ask the user and cut currentResults back; an empty list means cancelled or
            // nothing left to measure. A start that stops before the run gets the old results back.
            var resultsBeforeStart = currentResults;
            // Set only just before the run is handed over, so every earlier return or exception
            // restores resultsBeforeStart in the finally block.
            var measurementStarted = false;
            var particlesToMeasure = getParticlesToMeasureAndPrepareResults();
            if(particlesToMeasure.Count == 0)
            {
                return;
            }

            // A fresh progress VM and cancellation source are created for each run and cleared
            // again in the finally block.
            measurementVM.ProgressVM = new ProgressPercentageVM();
            cts = new CancellationTokenSource();

            updateMeasurementVM();

            try
            {
                // With no scan table the mode check is skipped.
                if((scanTableOrNull != null) && (scanTableOrNull.GetScanTableMovingMode() != ElvoTraControlScanTableMovingMode.ZByMicroscope))
                {
                    DialogHelper.ShowInformation("Measurement not possible. ScanTable MovingMode must be ZByMicroscope", "ElvoTra Information");
                    return;
                }

                if(activeSequencer.IsSequencerActive())
                {
                    DialogHelper.ShowInformation("Measurement not possible. Sequencer/Measurement already running: " + activeSequencer.GetActiveSequencerName(), "ElvoTra Information");
                    return;
                }

                // The application stays disabled while the checks and the run go on, and is
                // enabled again in finally.
                applicationEnableDisable.IsEnabled = false;

                // The Select is lazy and is enumerated again by each Min and Max and by the sort
                // strategy.
                var particlesWithPositionList = particlesToMeasure.Select(x => new ParticleWithMeasurementPosition(x, x.GetMeasurementPositionOrNull()));
                var currentPosition = positioner.GetGlobalPosition();
                if(askUserIfThereIsEnoughSpaceAroundObjective(particlesWithPositionList, currentPosition.X, currentPosition.Y) == false)
                {
                    return;
                }

                var sortedParticleList = StrategySelector.GetStrategy(particlesWithPositionList, sortListStrategy);
                // Listeners hear of the project change before any new result is added.
                OnProjectChanged?.Invoke();
                measurementStarted = true;
                // Results arrive through the OnSpectrumMeasured event while this await is pending.
                await measurementWithState.StartMeasurement(configuration.SpectrumMeasurementSettings, sortedParticleList, measurementVM.ProgressVM, cts.Token);
                // Needed after the run because fast dummy mode skips the update for each result.
                updateMeasurementVM();
            }
            catch(SequencerFailedException e)
            {
                // A stop by the user ends the run without a warning.
                if(e.Status != SequencerFinishedStatus.StoppedByUser)
                {
                    DialogHelper.ShowWarning("Could not measure Spectrum. " + e.Message, "ElvoTra Warning");
                }
            }
            catch(Exception e) // any other exception, especially the ones of ElvoTraControl, are not catchable, therefore we catch all exceptions
            {
                DialogHelper.ShowWarning("Could not measure Spectrum. Possible reasons: other Measurement was started in ElvoTraControl", "ElvoTra Warning", e.ToString());
            }
            finally
            {
                applicationEnableDisable.IsEnabled = true;
                measurementVM.ProgressVM?.Dispose();
                measurementVM.ProgressVM = null;
                cts = null;
                if (!measurementStarted)
                {
                    currentResults = resultsBeforeStart;
                    updateMeasurementVM();
                }
                // Refreshes the commands now that MeasurementRunning has gone back to false.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void measurementWithState_OnSpectrumMeasured(ParticleAndResult aResult)
        {
            // The event is raised on a worker thread, so the list and VM are changed on the UI
            // thread. Invoke blocks until that is done, so the run waits for each append.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                currentResults.Add(aResult);
                // Fast dummy mode skips the update for each result; StartMeasurement updates once
                // at the end.
                if (!DeveloperFlags.ParticleScout.Measurement_CreateRandomSpectraFast)
                {
                    updateMeasurementVM();
                }
            }));

            // Warnings are added on the UI thread too, in a dispatcher call of their own.
            if (aResult.MeasurementInfo.AutofocusResult == AutofocusResult.Warning)
            {
                // Uses the particle name and the autofocus message, which may be null.
                var warningMessageVM = new MeasurementWarningMessageVM(aResult.Particle.Name, "Autofocus", aResult.MeasurementInfo.AutofocusWarningOrNull);
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => measurementVM.MeasurementWarningDisplayerVM.AddWarningMessage(warningMessageVM)));
            }

        }

        private List<Particle> getParticlesToMeasureAndPrepareResults()
        {
            if(particleList == null)
            {
                return new List<Particle>();
            }

            // The VM index is shifted down by one to a zero-based index. For example, a selected
            // value of 3 becomes index 2.
            var selectedIndex = MeasurementHelper.GetFirstMeasurementIndexFromUser(measurementVM.SelectedParticleIndex.Value - 1, currentResults.Count, particleList.Count);
            if(selectedIndex == null)
            {
                return new List<Particle>();
            }

            // The selection is set to the number of results held before the trim.
            selectLastMeasurementInVM();
            // For example, with 5 results, Continue keeps all 5, preview at index 2 keeps the
            // first 2, and Start New keeps none.
            keepCurrentResultsToIndex(selectedIndex.Value);

            // Only particles without a kept result are measured. Their new results are appended
            // after the kept ones.
            return MeasurementHelper.GetParticlesWithoutResults(particleList, currentResults);
        }

        private void keepCurrentResultsToIndex(int aFirstIndex)
        {
            currentResults = currentResults.Take(aFirstIndex).ToList();
        }

        private void selectLastMeasurementInVM()
        {
            measurementVM.SelectedParticleIndex.Value = currentResults.Count;
        }

        private static bool askUserIfThereIsEnoughSpaceAroundObjective(IEnumerable<ParticleWithMeasurementPosition> particlesWithPositionList, double x, double y)
        {
            // The bounding box spans every measurement position. Its first corner is (minX, maxY)
            // and its second is (maxX, minY).
            var minX = particlesWithPositionList.Min((p) => p.MeasurementPosition.X);
            var maxX = particlesWithPositionList.Max((p) => p.MeasurementPosition.X);
            var minY = particlesWithPositionList.Min((p) => p.MeasurementPosition.Y);
            var maxY = particlesWithPositionList.Max((p) => p.MeasurementPosition.Y);

            var enoughSpaceAroundObjective = AskUserIfEnoughSpaceForMovement.IsThereEnoughSpaceAroundObjective(
                "Particle Scout",
                new Position(x, y, 0),
                new BoundingBox(new Position(minX, maxY, 0), new Position(maxX, minY, 0)));
            return enoughSpaceAroundObjective;
        }

        static private bool isFeatureManualTrueSurfaceAvailable()
        {
            try
            {
                // A missing file, or any exception while resolving the path, turns the feature
                // off.
                return File.Exists(ElvoTraDirectories.Instance.TrueMatch.ParticleScoutFeatureManualTrueSurfaceFile);
            }
            catch
            {
                return false;
            }
        }
    }
}
