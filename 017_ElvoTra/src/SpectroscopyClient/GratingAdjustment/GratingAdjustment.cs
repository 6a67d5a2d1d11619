/*
 * Drives grating adjustment for a spectrograph and CCD camera. It builds a view model, wires its
 * commands and change events to grating moves, to the live CCD spectrum and image, and to optional
 * check measurements, and writes corrected UHTS grating offset and gamma values to the device.
 * Most actions run through ProgressHelper, call the calibration proxy or UHTS setup, then refresh
 * the shown center wavelength and the spectrum's wavelength axis. The measurement modes exclude
 * each other: each show method stops the others before toggling its own flag.
 * updateHighlightMarker sets the pixel window that updateAnalysis evaluates on every new spectrum,
 * and each move records the center wavelength that the gamma command needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using ElvoTra.Base;
using ElvoTra.Base.Licensing;
using ElvoTra.Base.UI.GraphViewer;
using ElvoTra.CCDService.Contracts.Configuration;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;
using ElvoTra.SpectroscopyClient.CCDCameraImage;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;
using ElvoTra.SpectrumEvaluation;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    public class GratingAdjustment
    {
        /// <summary>
        /// Calibration proxy used for reading positions, moving the grating, computing target
        /// positions and getting pixel wavelengths.
        /// </summary>
        private readonly ISpectrographCalibration spectrographProxy;
        private readonly CCDClient ccdClient;
        private readonly CCDCameraImage.CCDCameraImage ccdImage;
        private readonly CCDSpectrum ccdSpectrum;
        /// <summary>
        /// Mask drawn on the spectrum graph; updateHighlightMarker clears it and refills it with
        /// one range around the target pixel or wavelength.
        /// </summary>
        private readonly RangeMask highlightRange;
        /// <summary>
        /// Null when the spectrograph has no Acton setup or the support license is missing; every
        /// use checks for null first.
        /// </summary>
        private readonly ActonCheck actonCheck;
        /// <summary>
        /// Null without a UHTS setup or support license; the show and stop methods return early in
        /// that case.
        /// </summary>
        private readonly UHTSFocusCheck uhtsFocusCheck;
        /// <summary>
        /// Null unless a UHTS setup, the support license and the developer flag are all present.
        /// </summary>
        private readonly UHTSReproducabilityCheck uhtsReproducabilityCheck;
        private readonly EmissionLineQuickList quickList;
        private readonly SpectrographAccessor.ElvoTraType spectrographType;
        /// <summary>
        /// Pixel window for peak analysis, set in updateHighlightMarker; updateAnalysis does
        /// nothing while it is null or out of range.
        /// </summary>
        private DoubleRange analysisPixelRange;
        /// <summary>
        /// Most recent peak positions, newest first and at most 10, used for the standard deviation
        /// in PeakAnalysisInfo; emptied whenever the window moves.
        /// </summary>
        private double[] lastPeakPositions = new double[0];
        /// <summary>
        /// Center wavelength reported by the last grating move; null before any move or when the
        /// move returned no position. The gamma command is only enabled while it has a value.
        /// </summary>
        private double? lastRealizedCenterWavelength;

        public GratingAdjustmentVM VM { get; } = new GratingAdjustmentVM();
        /// <summary>
        /// Raised after a grating offset or gamma was written and the stored calibration removed,
        /// so listeners can reload calibrations.
        /// </summary>
        public Action OnCalibrationsChanged;

        public GratingAdjustment(SpectroscopyAccessor aAccessor, IEnumerable<GratingAndGroupVM> aGratingVMs)
        {

            // Blocks on the async proxy call so the grating currently in place is known before the
            // selection list is filled.
            GratingPosition gratingPos = aAccessor.Spectrograph.CalibrationProxy.GetCurrentPosition().GetAwaiter().GetResult();
            GratingNr currentGratingNumber = gratingPos.Grating.GratingNumber;

            spectrographProxy = aAccessor.Spectrograph.CalibrationProxy;
            ccdClient = aAccessor.CCDClient;
            // Decides in updateAnalysis whether the peak position is the center of mass or the
            // sub-pixel position.
            spectrographType = aAccessor.Spectrograph.Type;

            VM.GratingIsMovable = aAccessor.Spectrograph.CanMoveGrating;

            VM.Gratings.SetPossibleValues(aGratingVMs, x => x.GratingName);
            // Preselects the grating whose number matches the current one; stays null when none
            // matches, which later code treats as no selection.
            VM.Gratings.Value = aGratingVMs.SingleOrNull(g => g.Grating.GratingNumber == currentGratingNumber);

            // UHTS controls are only built with a UHTS setup and the support license; otherwise
            // VM.UHTSVM stays null.
            this.initUHTSVM(aAccessor.Spectrograph.UHTSSetup, aAccessor.Spectrograph.CalibrationProxy, aAccessor.Spectrograph.UHTSStepTracker);

            this.actonCheck = this.initActonCheck(aAccessor);
            this.uhtsFocusCheck = this.initUHTSFocusCheck(aAccessor);
            this.uhtsReproducabilityCheck = this.initUHTSReproducabilityCheck(aAccessor);

            VM.MoveToDesiredCenterWavelengthCommand = new ActionCommand(() => this.moveToDesiredCenterWavelength());
            VM.SetWorkingWavelengthCommand = new ActionCommand<WavelengthVM>((WavelengthVM aVM) => this.setWorkingWavelength(aVM));

            // Choosing a grating moves to it at wavelength 0 and then rebuilds the emission line
            // lists for its calibration group.
            VM.Gratings.OnParameterChanged += () =>
            {
                if (VM.Gratings.Value is not null)
                {
                    this.moveGratingShowProgress(VM.Gratings.Value.Grating.GratingNumber, 0);
                    UpdateEmissionLines();
                }
            };

            // Changing the working wavelength or the border offset immediately recomputes the
            // target center wavelength and moves there.
            VM.MoveByOrderOrCCDPositionCommand = new ActionCommand(() => this.calculateDesiredCenterWavelengthAndMoveShowProgress());
            VM.WorkingWavelength.OnParameterChanged += () => this.calculateDesiredCenterWavelengthAndMoveShowProgress();
            VM.CCDLMRBorder.OnParameterChanged += () => this.calculateDesiredCenterWavelengthAndMoveShowProgress();

            VM.ShowCCDSpectrumCommand = new ActionCommand(() => this.showCCDSpectrum());
            // Both lambdas read this.ccdImage when they run, so the assignment a few lines below
            // still takes effect; the command stays disabled on a one-row sensor or without the
            // support license.
            VM.ShowCCDImageCommand = new ActionCommand(() => this.showCCDImage(this.ccdImage), () => this.ccdImage != null && LicenseProvider.SupportLicenseAvailable);

            // A camera image is only created for a sensor with more than one row.
            if (ccdClient.SensorInfo.PixelsY > 1 && LicenseProvider.SupportLicenseAvailable)
            {
                this.ccdImage = new CCDCameraImage.CCDCameraImage(ccdClient);
                VM.CCDCameraImageVM = ccdImage.VM;
            }

            this.ccdSpectrum = new CCDSpectrum(aAccessor.CCDClient, CCDTask.ContinuousSpectrum, null);
            // Every new continuous spectrum goes to updateAnalysis, which evaluates the peak
            // inside analysisPixelRange.
            this.ccdSpectrum.OnNewSpectrum += this.updateAnalysis;

            VM.CCDSpectrumVM = this.ccdSpectrum.VM;
            this.highlightRange = new RangeMask();
            var maskVM = new MaskAndDefaultVM(this.highlightRange, "Mask");

            VM.CCDSpectrumVM.GraphViewerVM.MaskVM = maskVM;
            // Redraws the graph's mask whenever the highlight range changes.
            maskVM.Mask.OnMaskChanged += () => VM.CCDSpectrumVM.GraphViewerVM.UpdateMask();

            quickList = new EmissionLineQuickList();
            // The quick list reads and writes the working wavelength through these callbacks;
            // writing it fires the move handler above.
            quickList.OnUseWorkingWavelength += (aWavelenth) => VM.WorkingWavelength.Value = aWavelenth;
            quickList.OnGetWorkingWavelength += () => VM.WorkingWavelength.Value;
            VM.QuickListVM = quickList.VM;

            VM.SupportLicenseAvailable = LicenseProvider.SupportLicenseAvailable;

            // A fixed grating cannot move, so lines come from a list with known pixel positions,
            // and choosing one only shifts the highlight marker.
            if (!aAccessor.Spectrograph.CanMoveGrating)
            {
                VM.FixedGratingVM = new FixedGratingVM();
                VM.FixedGratingVM.OnSelectedEmissionLineChanged += () =>
                {
                    this.updateHighlightMarker();
                };
            }

            // Either input recomputes the converted wavelength; the command below copies it into
            // the working wavelength, which starts a move.
            VM.LaserWavelengthForWavenumberConversion.OnParameterChanged += () => doWavenumberConversion();
            VM.WavenumberForWavenumberConversion.OnParameterChanged += () => doWavenumberConversion();

            VM.SetWorkingWavelengthFromWavenumberConversion = new ActionCommand(
                () =>
                {
                    VM.WorkingWavelength.Value = VM.WavelengthFromLaserWLAndWavenumber.Value;
                });

            // Sets the initial marker from the current position and border settings, then reads
            // the center wavelength and fills the line lists.
            this.updateHighlightMarker();
            this.readAndUpdateCurrentCenterWavelengthShowProgress();
            UpdateEmissionLines();
        }

        /// <summary>
        /// Stops every running measurement mode; optional checks that were never created are
        /// skipped.
        /// </summary>
        public void StopAllMeasurements()
        {
            this.stopCCDImageIfRunning();
            this.stopCCDSpectrumIfRunning();
            this.stopActonCheckIfRunning();
            this.stopUHTSFocusCheckIfRunning();
            this.stopUHTSReproducabilityCheckIfRunning();
        }

        /// <summary>
        /// Returns without a selected grating or calibration group and leaves the previous lists in
        /// place.
        /// </summary>
        public void UpdateEmissionLines()
        {
            if (VM.Gratings.Value == null || VM.Gratings.Value.CalibrationGroup.Value == null)
            {
                return;
            }

            this.quickList.ClearWavelengthQuickList();
            var lineInfos = VM.Gratings.Value.CalibrationGroup.Value.LineInfos;
            VM.EmissionLines = lineInfos.Select(x => new WavelengthVM(x.Wavelength.Value)).ToList();

            // For a fixed grating every line info must be an EmissionLineInfoFixed, otherwise Cast
            // throws InvalidCastException.
            if (VM.FixedGratingVM is not null)
            {
                VM.FixedGratingVM.EmissionLines = lineInfos
                    .Cast<EmissionLineInfoFixed>()
                    .Select(x => new FixedGratingEmissionLineVM(x, CreateFixedGratingEmissionLineString(x))).ToList();
            }
        }

        /// <summary>
        /// Formats one list entry: 435.8335 nm at pixel 812 with range 5 gives "435.83 nm - Pixel
        /// 812 ±5"; a Raman line shows its shift instead, such as "1001.40 1/cm - Pixel 812 ±5".
        /// </summary>
        public static string CreateFixedGratingEmissionLineString(EmissionLineInfoFixed aInfo)
        {
            var value = aInfo.Wavelength.Value;
            var unit = " nm";
            if (aInfo is EmissionLineInfoFixedRaman raman)
            {
                value = raman.RamanShift;
                unit = " 1/cm";
            }

            return value.ToStringInvariant("F2") + unit + " - Pixel " + aInfo.PixelPosition + " ±" + aInfo.PixelRange;
        }
        

        /// <summary>
        /// Builds the UHTS-only commands. Set zero is enabled only with the first grating selected
        /// and set grating offset only with any other grating; set gamma also needs a center
        /// wavelength from a previous move.
        /// </summary>
        private void initUHTSVM(IUHTSSetup aUHTSSetup, ISpectrographCalibration calibrationProxy, UHTSStepsTracker stepTracker)
        {
            if (aUHTSSetup is null || !LicenseProvider.SupportLicenseAvailable)
            {
                return;
            }

            VM.UHTSVM = new GratingAdjustmentUHTSVM();

            VM.UHTSVM.UHTSMoveToAbsoluteZeroCommand = new ActionCommand(() => this.uhtsMoveToAbsoluteZeroShowProgress(aUHTSSetup));
            VM.UHTSVM.UHTSSetZeroCommand = new ActionCommand(() => this.uhtsSetZeroShowProgress(aUHTSSetup), isFirstGratingSelected);
            VM.UHTSVM.UHTSMoveRelativeMinusCommand = new ActionCommand(() => this.uhtsMoveRelativeShowProgress(aUHTSSetup, -VM.UHTSVM.UHTSMoveRelativeSteps.Value));
            VM.UHTSVM.UHTSMoveRelativePlusCommand = new ActionCommand(() => this.uhtsMoveRelativeShowProgress(aUHTSSetup, VM.UHTSVM.UHTSMoveRelativeSteps.Value));
            VM.UHTSVM.OnIncreaseUHTSMoveRelativeSteps += () => vm_OnIncreaseUHTSMoveRelativeSteps(VM.UHTSVM);
            VM.UHTSVM.OnDecreaseUHTSMoveRelativeSteps += () => vm_OnDecreaseUHTSMoveRelativeSteps(VM.UHTSVM);
            VM.UHTSVM.UHTSSetGratingOffset = new ActionCommand(() => this.uhtsSetCurrentGratingOffset(aUHTSSetup, calibrationProxy), () => !this.isFirstGratingSelected() && LicenseProvider.SupportLicenseAvailable);
            VM.UHTSVM.UHTSSetGratingGamma = new ActionCommand(() => this.uhtsSetCurrentGratingGamma(aUHTSSetup, calibrationProxy), () => LicenseProvider.SupportLicenseAvailable && lastRealizedCenterWavelength.HasValue);

            // The resettable counter exists only when a step tracker reports step changes.
            if (stepTracker != null)
            {
                VM.UHTSVM.UHTSResetRelativeStepsCounter = new ActionCommand(() => this.resetUHTSStepsCounter());
                stepTracker.OnUHTSStepsChanged += this.updateUHTSStepsCounter;
            }

            // Reads the device description under a progress dialog to choose the commands that fit
            // its drive type.
            var description = ProgressHelper.Show("Connecting", aUHTSSetup.GetSpectrographDescription);

            // A harmonic drive gets encoder analysis and readout commands and returns here, so
            // only other drives get the TIM offset commands below, along with the hardware null
            // position search.
            if (description.Capabilities.Contains(SpectrographCapabilities.HasHarmonicDrive))
            {
                VM.UHTSVM.ShowRotationEncoder = true;
                VM.UHTSVM.AnalyzeEncoderDiscCommand = new ActionCommand(() => this.uhtsAnalyzeHarmonicDriveEncoderDiscShowProgress(aUHTSSetup));
                VM.UHTSVM.AnalyzeEncoderDiscResult = "not yet analyzed";

                VM.UHTSVM.RotationEncoderReadingTest = new ActionCommand(() => this.uhtsHarmonicDriveReadoutTest(aUHTSSetup));
                return;
            }
            else
            {
                VM.UHTSVM.UHTSFindHWNullPositionCommand = new ActionCommand(() => this.uhtsFindHardwareNullPositionShowProgress(aUHTSSetup));
            }

            VM.UHTSVM.UHTSGetTIMOffsetsCommand = new ActionCommand(() => this.uhtsGetTimOffsetsShowProgress(aUHTSSetup));
            VM.UHTSVM.UHTSStoreTIMOffsetCommand = new ActionCommand(() => this.uhtsStoreTimOffsetShowProgress(aUHTSSetup));
        }

        private void doWavenumberConversion()
        {
            VM.WavelengthFromLaserWLAndWavenumber.Value = WavenumberConverter.WavenumberToNanometer(VM.WavenumberForWavenumberConversion.Value, VM.LaserWavelengthForWavenumberConversion.Value);
        }

        /// <summary>
        /// Adds each reported step delta to the counter; 1000 then -250 leaves 750 until the
        /// counter is reset to 0.
        /// </summary>
        private void updateUHTSStepsCounter(int deltaSteps)
        {
            if (VM.UHTSVM != null)
            {
                var counter = VM.UHTSVM.ResettableStepsCounter;
                counter.Value = counter.Value + deltaSteps;
            }
        }

        private void resetUHTSStepsCounter()
        {
            if (VM.UHTSVM != null)
            {
                VM.UHTSVM.ResettableStepsCounter.Value = 0;
            }
        }
        
        /// <summary>
        /// Stores the current TIM offset on the device and shows the stored value; uint.MaxValue
        /// marks that no result came back.
        /// </summary>
        private void uhtsStoreTimOffsetShowProgress(IUHTSSetup aUHTSSetup)
        {
            if (VM.UHTSVM == null)
            {
                return;
            }

            ProgressHelper.Show("Storing TIM Offset", async _ =>
            {
                var result = await aUHTSSetup.StoreCurrentTIMOffset_OrNULL();
                if (result is not null)
                {
                    VM.UHTSVM.StorageResultTIMOffset.Value = result.StoredTIMOffset;
                }
                else
                {
                    VM.UHTSVM.StorageResultTIMOffset.Value = uint.MaxValue;
                }
            });
        }

        /// <summary>
        /// Reads the startup and stored TIM offsets; both show uint.MaxValue when the device
        /// returned none.
        /// </summary>
        private void uhtsGetTimOffsetsShowProgress(IUHTSSetup aUHTSSetup)
        {
            if (VM.UHTSVM == null)
            {
                return;
            }

            ProgressHelper.Show("Reading TIM Offsets", async _ =>
            {
                var result = await aUHTSSetup.GetTIMOffsets_OrNULL();
                if (result is not null)
                {
                    VM.UHTSVM.StartupTIMOffset.Value = result.StartupTIMOffset;
                    VM.UHTSVM.StoredTIMOffset.Value = result.StoredTIMOffset;
                }
                else
                {
                    VM.UHTSVM.StartupTIMOffset.Value = uint.MaxValue;
                    VM.UHTSVM.StoredTIMOffset.Value = uint.MaxValue;
                }
            });
        }

        private void uhtsFindHardwareNullPositionShowProgress(IUHTSSetup aUHTSSetup)
        {
            if (VM.UHTSVM == null)
            {
                return;
            }

            // Selects index 0 before homing, the same grating that the set-zero command requires.
            VM.Gratings.ValueIndexSilent = 0;

            ProgressHelper.Show("Hardware Find null position", async _ =>
            {
                var result = await aUHTSSetup.FindHardwareHomePosition_OrNULL();
                if (result is not null)
                {
                    // The seek code is shown as text and the raw status as a number; "not
                    // possible" and uint.MaxValue stand for no result.
                    VM.UHTSVM.FindNullPositionResult.Value = FindHomePositionToResultToString(result.SeekResult);
                    VM.UHTSVM.FindNullPositionStatus.Value = result.SeekStatusValue;
                }
                else
                {
                    VM.UHTSVM.FindNullPositionResult.Value = "not possible";
                    VM.UHTSVM.FindNullPositionStatus.Value = uint.MaxValue;
                }
            });
        }

        private void uhtsAnalyzeHarmonicDriveEncoderDiscShowProgress(IUHTSSetup aUHTSSetup)
        {
            if (VM.UHTSVM == null)
            {
                return;
            }

            ProgressHelper.ShowCatchOCE("Analyzing Encoder Disc", async (_, ct) =>
            {
                // Cancelling the progress dialog forwards the cancel to the device so the disc
                // analysis stops there as well.
                ct.Register(aUHTSSetup.Cancel_AnalyzeRotationEncoderDisc);

                var result = await aUHTSSetup.AnalyzeRotationEncoderDisc();
                VM.UHTSVM.AnalyzeEncoderDiscResult = result.ResultString;
            });
        }

        /// <summary>
        /// Maps the seek code to text: 0 gives "success", 1 gives "failed", and any other value,
        /// such as 7, gives "unexpected 7".
        /// </summary>
        private static string FindHomePositionToResultToString(uint aResult)
        {
            return aResult switch
            {
                0 => "success",
                1 => "failed",
                _ => $"unexpected {aResult}"
            };
        }

        private void uhtsMoveToAbsoluteZeroShowProgress(IUHTSSetup aUHTSSetup)
        {
            // Selects the first grating, then moves to zero and refreshes the center wavelength
            // and x axis.
            VM.Gratings.ValueIndexSilent = 0;

            ProgressHelper.ShowCatchOCE("Moving to Zero Position", async _ =>
            {
                await aUHTSSetup.MoveToZeroPosition();
                await this.readAndUpdateCurrentCenterWavelength();
            });
        }

        private void uhtsSetZeroShowProgress(IUHTSSetup aUHTSSetup)
        {
            ProgressHelper.ShowCatchOCE("Defining new Zero Position", async _ =>
            {
                await aUHTSSetup.SetZeroPosition();
                await this.readAndUpdateCurrentCenterWavelength();
            });
        }

        /// <summary>
        /// Takes the current stepper position as the new offset of the selected grating, after
        /// confirmation, and writes it to the grating EEPROM data while keeping the Adjust value.
        /// The saved calibration for this grating, spectrograph and camera is then removed and the
        /// proxy reloads its calibrations.
        /// </summary>
        private void uhtsSetCurrentGratingOffset(IUHTSSetup aUHTSSetup, ISpectrographCalibration calibrationProxy)
        {
            GratingAndGroupVM selectedGrating = VM.Gratings.Value;
            if (selectedGrating == null)
            {
                return;
            }

            if (DialogHelper.ShowOKCancel("Really set new Grating Offset of Grating " + selectedGrating.Grating.DisplayNameWithoutBlaze + "?\nThis will also delete the current Grating calibration.").IsNoOrCancel())
            {
                return;
            }

            ProgressHelper.ShowCatchOCE("Setting Grating Offset Position", async _ =>
            {
                CalibrationRelevantParametersBase calibrationParameters_base = await calibrationProxy.GetCalibrationRelevantParameters(selectedGrating.Grating);
                // Expects UHTS parameters; the cast throws InvalidCastException for any other
                // type.
                CalibrationRelevantParameters_UHTS parameters = (CalibrationRelevantParameters_UHTS)calibrationParameters_base;

                UHTSSpectrographPosition currentPos = (UHTSSpectrographPosition)(await aUHTSSetup.GetCurrentPosition()).SpectrographPosition;
                int currentStepPosition = (int)currentPos.StepperPosition;

                // With a rotation encoder and harmonic drive disc, the stored offset angle is
                // turned into disc steps (its fraction of a turn times StepsForFullRotation), and
                // the encoder reading is converted into a step position.
                if ((parameters.GlobalDefaults.RotationEncoderInfo_OrNULL is not null) && (parameters.HDDiscProperties_OrNULL is not null))
                {
                    var currentAngle_rad = parameters.GratingValues.Offset_AngleRad / 2 / Math.PI * parameters.HDDiscProperties_OrNULL.StepsForFullRotation;
                    var rotationParameters = new RotationSensorParameters(parameters.GlobalDefaults.RotationEncoderInfo_OrNULL, parameters.HDDiscProperties_OrNULL);
                    currentStepPosition = (int)new UHTS_GratingRotation_Correction_HarmonicDrive(new HarmonicDriveCorrectionParameter(currentAngle_rad, parameters.HDDiscProperties_OrNULL.GratingAngleCorrectionFactor, rotationParameters)).CalculateStepPositionFromHDPosition(currentPos.StepperPosition);
                }

                // Rejects positions far from the grating's current offset, and nothing is written.
                if (IsCurrentPositionTooFarFromGratingOffset(currentStepPosition, parameters.RotationSteps, parameters.GratingValues.Offset_AngleRad, parameters.GratingValues.FocalLength))
                {
                    DialogHelper.ShowWarning("The current Grating position is too far away from the default Grating Offset", "Not using this Position as Grating Offset");
                    return;
                }

                // Converts steps back to an angle: with 180 worm wheel rotations per turret turn
                // and 4000 steps per worm wheel rotation, one turn is 720000 steps, so step 36000
                // gives 2π·0.05 ≈ 0.314 rad.
                float newOffsetValue = (float)(2 * Math.PI * currentStepPosition / ((float)parameters.RotationSteps.WormWheelRotationsForOneTurretRotation * (float)parameters.RotationSteps.StepsForOneWormWheelRotation));
                var newEEPROMData = parameters.GratingValues.WithOffsetAndAdjust(newOffsetValue, parameters.GratingValues.Adjust);

                await aUHTSSetup.WriteGratingsList(new[] { newEEPROMData }.ToList());

                string spectrographIdentifier = await this.spectrographProxy.GetIdentifier();
                // Drops the saved calibration entry for this grating, spectrograph and camera
                // before the proxy reloads, so the old calibration is not applied to the new
                // offset.
                CurrentCalibrationConfigLoaderSaver.RemoveEntryAndSave(CalibrationIdentifierConfig.Create(selectedGrating.Grating, spectrographIdentifier, this.ccdClient.SensorInfo.CameraIdentifier));
                await calibrationProxy.UpdateGratingCalibrationsFromCalibrationStore();

                this.OnCalibrationsChanged?.Invoke();
            });
        }

        /// <summary>
        /// Turns the offset angle into a step position and allows a deviation of 6e5 divided by the
        /// focal length. An offset of 0.314159 rad with 720000 steps per turn lies near step 36000,
        /// and a focal length of 500 allows 1200 steps, so position 37300 counts as too far.
        /// </summary>
        private static bool IsCurrentPositionTooFarFromGratingOffset(int aCurrentPosition, UHTSRotationSteps rotationSteps, float currentGratingOffset, float focalLength)
        {
            var offsetPosition = (int)((currentGratingOffset / (2 * Math.PI)) * (float)rotationSteps.StepsForOneWormWheelRotation * (float)rotationSteps.WormWheelRotationsForOneTurretRotation);
            var maxDeviation = (int)(6e5 / focalLength);

            return Math.Abs(aCurrentPosition - offsetPosition) > maxDeviation;
        }

        /// <summary>
        /// Computes the gamma angle that explains the last realized center wavelength at the
        /// current grating angle. It writes that gamma into the Adjust value and keeps the offset,
        /// then drops the stored calibration and reloads, as the offset command does.
        /// </summary>
        private void uhtsSetCurrentGratingGamma(IUHTSSetup aUHTSSetup, ISpectrographCalibration calibrationProxy)
        {
            GratingAndGroupVM selectedGrating = VM.Gratings.Value;
            if (selectedGrating == null || lastRealizedCenterWavelength.HasValue == false)
            {
                return;
            }

            if (DialogHelper.ShowOKCancel("Really set new Grating Gamma of Grating " + selectedGrating.Grating.DisplayNameWithoutBlaze + "?\nThis will also delete the current Grating calibration.").IsNoOrCancel())
            {
                return;
            }

            ProgressHelper.ShowCatchOCE("Setting Grating Gamma", async _ =>
            {
                CalibrationRelevantParametersBase calibrationParameters_base = await calibrationProxy.GetCalibrationRelevantParameters(selectedGrating.Grating);
                CalibrationRelevantParameters_UHTS parameters = (CalibrationRelevantParameters_UHTS)calibrationParameters_base;

                var finalPosition = await aUHTSSetup.GetCurrentPosition();

                // The default calculator works in stepper steps, with the offset angle converted
                // to a step position over one full turret turn.
                IUHTSRotationCorrectionCalculator rotationCalculator = new UHTS_GratingRotation_Correction(new UHTSRotationCorrectionParameters(
                     parameters.GratingValues.Offset_AngleRad / 2 / Math.PI * parameters.RotationSteps.StepsForOneWormWheelRotation * parameters.RotationSteps.WormWheelRotationsForOneTurretRotation,
                     null),
                     parameters.RotationSteps);

                UHTSSpectrographPosition currentPos = (UHTSSpectrographPosition)finalPosition.SpectrographPosition;

                // On harmonic drive hardware the calculator is replaced, and the encoder reading
                // is converted to a step position before the angle is derived.
                if ((parameters.GlobalDefaults.RotationEncoderInfo_OrNULL is not null) && (parameters.HDDiscProperties_OrNULL is not null))
                {
                    var currentAngle_rad = parameters.GratingValues.Offset_AngleRad / 2 / Math.PI * parameters.HDDiscProperties_OrNULL.StepsForFullRotation;
                    var rotationParameters = new RotationSensorParameters(parameters.GlobalDefaults.RotationEncoderInfo_OrNULL, parameters.HDDiscProperties_OrNULL);
                    rotationCalculator = new UHTS_GratingRotation_Correction_HarmonicDrive(new HarmonicDriveCorrectionParameter(currentAngle_rad, parameters.HDDiscProperties_OrNULL.GratingAngleCorrectionFactor, rotationParameters));
                    currentPos = new UHTSSpectrographPosition(finalPosition.SpectrographPosition.CenterWavelength, (int)((UHTS_GratingRotation_Correction_HarmonicDrive)rotationCalculator).CalculateStepPositionFromHDPosition(currentPos.StepperPosition));
                }

                // lastRealizedCenterWavelength is the wavelength the spectrograph reported at the
                // end of the last move.
                Angle currentGamma = getGammaForWavelengthAndGratingAngle(rotationCalculator, lastRealizedCenterWavelength.Value, currentPos, parameters.GratingValues.GroovesPerMM);
                Angle currentGratingGamma = Angle.FromRad(UHTSGratingEEPROMData.GammaFromAdjustValue(parameters.GratingValues.Adjust));

                // A difference of more than one degree from the stored gamma is rejected, and
                // nothing is written.
                if (IsNewGammaTooFarFromCurrentGratingGamma(currentGamma, currentGratingGamma))
                {
                    DialogHelper.ShowWarning("The calculated Gamma angle " + currentGamma.ToString(Angle.DisplayStyle.Degree) + " is too far away from the default Grating Gamma " + currentGratingGamma.ToString(Angle.DisplayStyle.Degree), "Not changing Grating Gamma");
                    return;
                }

                var newAdjustValue = (float)UHTSGratingEEPROMData.AdjustValueFromGamma((double)currentGamma);
                var newEEPROMData = parameters.GratingValues.WithOffsetAndAdjust(parameters.GratingValues.Offset_AngleRad, newAdjustValue);
                await aUHTSSetup.WriteGratingsList(new[] { newEEPROMData }.ToList());

                string spectrographIdentifier = await this.spectrographProxy.GetIdentifier();
                CurrentCalibrationConfigLoaderSaver.RemoveEntryAndSave(CalibrationIdentifierConfig.Create(selectedGrating.Grating, spectrographIdentifier, this.ccdClient.SensorInfo.CameraIdentifier));
                await calibrationProxy.UpdateGratingCalibrationsFromCalibrationStore();

                this.OnCalibrationsChanged?.Invoke();
            });
        }

        /// <summary>
        /// Solves the constant-deviation grating equation λ = 2·d·sin(θ)·cos(γ/2) for γ. With 500
        /// nm and 1200 lines/mm (d ≈ 833.3 nm), 500/833.3/2 = 0.3; at θ = 20° that divided by 0.342
        /// is 0.877, acos gives about 28.7°, so γ ≈ 57.4°.
        /// </summary>
        private static Angle getGammaForWavelengthAndGratingAngle(IUHTSRotationCorrectionCalculator rotationCalculator, double aWavelength, UHTSSpectrographPosition currentPosition, GratingGroovesPerMM groovesPerMM)
        {
            var finalRotationPositionRadians = (double)rotationCalculator.GetGratingRotation_FromStepperMotorPosition(currentPosition.StepperPosition);
            var resultGamma = Angle.FromRad(2 * Math.Acos((aWavelength / groovesPerMM.LineDistance_nm / 2) / Math.Sin(finalRotationPositionRadians)));

            return resultGamma;
        }

        /// <summary>
        /// Both angles are cast the same way, so their difference is compared with one degree in a
        /// common unit.
        /// </summary>
        private static bool IsNewGammaTooFarFromCurrentGratingGamma(Angle newGamma, Angle currentGratingGamma)
        {
            var maxDeviation = Angle.FromDegrees(1);

            return Math.Abs((float)(newGamma - currentGratingGamma)) > (float)maxDeviation;
        }

        private void uhtsMoveRelativeShowProgress(IUHTSSetup aUHTSSetup, int aSteps)
        {
            ProgressHelper.ShowCatchOCE($"Moving {aSteps} steps", async _ =>
            {
                await aUHTSSetup.MoveTurretStepwise(aSteps);
                await this.readAndUpdateCurrentCenterWavelength();
            });
        }

        /// <summary>
        /// Step sizes offered by the plus and minus buttons, largest first.
        /// </summary>
        private static readonly List<int> possibleSteps = new List<int>()
        {
            200000, 100000, 50000, 5000, 2500, 500, 100, 20, 4, 1
        };

        /// <summary>
        /// Picks the largest listed size below the current value: 3000 becomes 2500, and 1 or less
        /// stays unchanged.
        /// </summary>
        private static void vm_OnDecreaseUHTSMoveRelativeSteps(GratingAdjustmentUHTSVM aVM)
        {
            var val = aVM.UHTSMoveRelativeSteps.Value;
            foreach (var item in possibleSteps)
            {
                if (item < val)
                {
                    aVM.UHTSMoveRelativeSteps.Value = item;
                    return;
                }
            }
        }

        /// <summary>
        /// Walks the sizes in ascending order and picks the first larger one: 3000 becomes 5000, 0
        /// becomes 1, and 200000 or more stays. The list is copied before Reverse so the shared
        /// static order stays intact.
        /// </summary>
        private static void vm_OnIncreaseUHTSMoveRelativeSteps(GratingAdjustmentUHTSVM aVM)
        {
            var val = aVM.UHTSMoveRelativeSteps.Value;
            var possibleStepsReverse = possibleSteps.ToList();
            possibleStepsReverse.Reverse();

            foreach (var item in possibleStepsReverse)
            {
                if (item > val)
                {
                    aVM.UHTSMoveRelativeSteps.Value = item;
                    return;
                }
            }
        }
        
        /// <summary>
        /// Creates the focus check only with a UHTS setup and support license; it shares the
        /// grating selection parameter with this view model.
        /// </summary>
        private UHTSFocusCheck initUHTSFocusCheck(SpectroscopyAccessor aAccessor)
        {
            if (aAccessor.Spectrograph.UHTSSetup != null && LicenseProvider.SupportLicenseAvailable)
            {
                var uhtsFocusCheck = new UHTSFocusCheck(aAccessor.Spectrograph.CalibrationProxy, aAccessor.CCDClient, aAccessor.Spectrograph.TypeDescription.SpectrographType, VM.Gratings);
                VM.UHTSFocusCheckVM = uhtsFocusCheck.VM;

                VM.ShowUHTSFocusCheckCommand = new ActionCommand(() => this.showUHTSFocusCheck());

                return uhtsFocusCheck;
            }

            return null;
        }

        private ActonCheck initActonCheck(SpectroscopyAccessor aAccessor)
        {
            if (aAccessor.Spectrograph.ActonSetup != null && LicenseProvider.SupportLicenseAvailable)
            {
                var actonCheck = new ActonCheck(aAccessor.Spectrograph.CalibrationProxy, aAccessor.Spectrograph.ActonSetup, aAccessor.CCDClient, aAccessor.Spectrograph.TypeDescription.SpectrographType, VM.Gratings);
                VM.ActonCheckVM = actonCheck.VM;

                // The check follows grating changes made here and can ask for a move to a given
                // grating at the desired center wavelength.
                VM.Gratings.OnParameterChanged += () => actonCheck.UpdateCurrentActonGrating();

                actonCheck.OnMoveToGratingAndDesiredWavelength += (GratingNr aGratingNumber) => this.moveGratingShowProgress(aGratingNumber, VM.DesiredCenterWavelength.Value);
                VM.ShowActonCheckCommand = new ActionCommand(() => this.showActonCheck());

                return actonCheck;
            }

            return null;
        }

        /// <summary>
        /// Stops the other modes, then toggles the focus check flag; an active check is stopped
        /// here, while turning it on only sets the flag.
        /// </summary>
        private void showUHTSFocusCheck()
        {
            if (this.uhtsFocusCheck == null)
            {
                return;
            }

            this.stopCCDImageIfRunning();
            this.stopCCDSpectrumIfRunning();
            this.stopActonCheckIfRunning();
            this.stopUHTSReproducabilityCheckIfRunning();

            if (VM.UHTSFocusCheckIsActive)
            {
                this.uhtsFocusCheck.StopMeasurementShowProgress();
            }

            VM.UHTSFocusCheckIsActive = !VM.UHTSFocusCheckIsActive;
        }

        private void showActonCheck()
        {
            if (this.actonCheck == null)
            {
                return;
            }

            this.stopCCDImageIfRunning();
            this.stopCCDSpectrumIfRunning();
            this.stopUHTSFocusCheckIfRunning();
            this.stopUHTSReproducabilityCheckIfRunning();

            if (VM.ActonCheckIsActive)
            {
                this.actonCheck.StopMeasurementShowProgress();
            }

            VM.ActonCheckIsActive = !VM.ActonCheckIsActive;
        }

        /// <summary>
        /// Unlike the check toggles, this starts or stops the camera image itself before flipping
        /// the flag.
        /// </summary>
        private void showCCDImage(CCDCameraImage.CCDCameraImage aCCDImage)
        {
            this.stopCCDSpectrumIfRunning();
            this.stopActonCheckIfRunning();
            this.stopUHTSFocusCheckIfRunning();
            this.stopUHTSReproducabilityCheckIfRunning();

            if (VM.CCDImageIsActive)
            {
                aCCDImage.StopMeasurementShowProgress();
            }
            else
            {
                aCCDImage.StartMeasurementShowProgress();
            }

            VM.CCDImageIsActive = !VM.CCDImageIsActive;
        }

        private void showCCDSpectrum()
        {
            this.stopCCDImageIfRunning();
            this.stopActonCheckIfRunning();
            this.stopUHTSFocusCheckIfRunning();
            this.stopUHTSReproducabilityCheckIfRunning();

            if (VM.CCDSpectrumIsActive)
            {
                this.ccdSpectrum.StopMeasurementShowProgress();
            }
            else
            {
                // Refreshes the wavelength axis before the continuous spectrum starts, so spectra
                // are shown against the current position.
                ProgressHelper.Show("Updating X-Axis", async () => await this.updateCCDSpectrumXAxis());

                this.ccdSpectrum.StartMeasurementShowProgress();
            }

            VM.CCDSpectrumIsActive = !VM.CCDSpectrumIsActive;
        }
        
        private UHTSReproducabilityCheck initUHTSReproducabilityCheck(SpectroscopyAccessor aAccessor)
        {
            if (aAccessor.Spectrograph.UHTSSetup != null && LicenseProvider.SupportLicenseAvailable && DeveloperFlags.IsDevelop())
            {
                // The check pulls the emission line for the current working wavelength through
                // getEmissionLineInfo whenever it needs it.
                var uhtsReproducabilityCheck = new UHTSReproducabilityCheck(aAccessor.Spectrograph.CalibrationProxy, aAccessor.CCDClient, this.getEmissionLineInfo);
                VM.UHTSReproducabilityVM = uhtsReproducabilityCheck.VM;

                VM.ShowUHTSReproducabilityCommand = new ActionCommand(() => this.showUHTSReproducabilityCheck());

                return uhtsReproducabilityCheck;
            }

            return null;
        }

        /// <summary>
        /// Finds the line whose wavelength equals the working wavelength exactly, so the working
        /// wavelength must be a value taken from the line list, such as one picked from
        /// EmissionLines. Throws when there is no group, no matching line, or the line is not a
        /// UHTS line.
        /// </summary>
        private EmissionLineInfoUHTS getEmissionLineInfo()
        {
            var workingWL = VM.WorkingWavelength.Value;
            if (VM.Gratings.Value == null || VM.Gratings.Value.CalibrationGroup.Value == null)
            {
                throw new Exception("keine Calibration Group für das Gitter");
            }

            var line = VM.Gratings.Value.CalibrationGroup.Value.LineInfos.SingleOrNull(x => x.Wavelength.Value == workingWL) as EmissionLineInfoUHTS;
            if (line == null)
            {
                throw new Exception(string.Format("keine Emission Line Info für {0}nm gefunden", workingWL));
            }

            return line;
        }

        private void showUHTSReproducabilityCheck()
        {
            if (this.uhtsReproducabilityCheck == null)
            {
                return;
            }

            this.stopCCDImageIfRunning();
            this.stopCCDSpectrumIfRunning();
            this.stopActonCheckIfRunning();
            this.stopUHTSFocusCheckIfRunning();

            if (VM.UHTSReproducabilityIsActive)
            {
                this.uhtsReproducabilityCheck.StopMeasurementShowProgress();
            }

            VM.UHTSReproducabilityIsActive = !VM.UHTSReproducabilityIsActive;
        }

        /// <summary>
        /// Sets the spectrum x axis to the pixel wavelengths at the current position; without a
        /// grating calibration the proxy raises a fault and the axis keeps its previous values.
        /// </summary>
        private async Task updateCCDSpectrumXAxis()
        {
            try
            {
                double[] xAxis = (await spectrographProxy.GetPixelWavelengthsAtCurrentPosition()).Select(x => x.Value).ToArray();
                this.ccdSpectrum.SetXAxis(xAxis);
            }
            catch (FaultException<SpectrographCalibrationException>)
            {
                // Grating calibration does not exist
            }
        }

        private void stopUHTSReproducabilityCheckIfRunning()
        {
            if (this.uhtsReproducabilityCheck == null)
            {
                return;
            }

            if (VM.UHTSReproducabilityIsActive)
            {
                this.uhtsReproducabilityCheck.StopMeasurementShowProgress();
                VM.UHTSReproducabilityIsActive = false;
            }
        }

        private void stopUHTSFocusCheckIfRunning()
        {
            if (this.uhtsFocusCheck == null)
            {
                return;
            }

            if (VM.UHTSFocusCheckIsActive)
            {
                this.uhtsFocusCheck.StopMeasurementShowProgress();
                VM.UHTSFocusCheckIsActive = false;
            }
        }

        private void stopActonCheckIfRunning()
        {
            if (this.actonCheck == null)
            {
                return;
            }

            if (VM.ActonCheckIsActive)
            {
                this.actonCheck.StopMeasurementShowProgress();
                VM.ActonCheckIsActive = false;
            }
        }

        private void stopCCDSpectrumIfRunning()
        {
            if (VM.CCDSpectrumIsActive)
            {
                VM.CCDSpectrumIsActive = false;
                this.ccdSpectrum.StopMeasurementShowProgress();
            }
        }

        private void stopCCDImageIfRunning()
        {
            if (VM.CCDImageIsActive && ccdImage != null)
            {
                this.ccdImage.StopMeasurementShowProgress();
                VM.CCDImageIsActive = false;
            }
        }

        /// <summary>
        /// Index 0 of the grating list enables set zero, and any other index enables set offset.
        /// </summary>
        private bool isFirstGratingSelected()
        {
            return VM.Gratings.ValueIndex == 0;
        }

        /// <summary>
        /// Computes the grating position that puts Order × WorkingWavelength on the chosen pixel,
        /// stores its center wavelength as desired and moves there. The grating equation depends
        /// only on order times wavelength, so order 2 at 253.652 nm targets 507.304 nm.
        /// </summary>
        private void calculateDesiredCenterWavelengthAndMoveShowProgress()
        {
            var selectedWavelength = VM.Order * VM.WorkingWavelength.Value;
            var pixelAtWavelength = getDesiredCCDPixelPosition();

            if (VM.Gratings.Value == null)
            {
                throw new Exception("VM.Gratings.Value == null");
            }

            try
            {
                ProgressHelper.ShowCatchOCE("Calculating Grating Position", async _ =>
                {
                    var newPosition = await spectrographProxy.GetGratingPosition_ForWavelengthAtPixel(new Wavelength(selectedWavelength), VM.Gratings.Value.Grating, pixelAtWavelength);
                    VM.DesiredCenterWavelength.Value = newPosition.SpectrographPosition.CenterWavelength;
                });
            }
            catch (FaultException<SpectrographCalibrationException> exp)
            {
                DialogHelper.ShowWarning(exp.Detail.Message, "ElvoTra Warning", exp.Detail.ToString());
            }
            this.moveToDesiredCenterWavelength();
        }

        /// <summary>
        /// Maps CCDLMR 0, 1 or any other value to left, center or right; with 2048 pixels and
        /// border 10 that is 10, 1024 or 2037. The result is clamped to 0..PixelsX, so a right
        /// border of 3000 gives 0.
        /// </summary>
        private int getDesiredCCDPixelPosition()
        {
            int ccdLMR = VM.CCDLMR;
            int borderOffset = VM.CCDLMRBorder.Value;
            int ccdPixelsX = ccdClient.SensorInfo.PixelsX;

            int desiredPosition;
            if (ccdLMR == 0)
            {
                desiredPosition = borderOffset;
            }
            else if (ccdLMR == 1)
            {
                desiredPosition = ccdPixelsX / 2;
            }
            else
            {
                desiredPosition = ccdPixelsX - 1 - borderOffset;
            }

            desiredPosition = Math.Min(desiredPosition, ccdPixelsX);
            desiredPosition = Math.Max(desiredPosition, 0);

            return desiredPosition;
        }

        private void moveToDesiredCenterWavelength()
        {
            // Passes GratingNr -1 as a value that names no grating; moveGratingShowProgress then
            // shows only the wavelength in its message.
            this.moveGratingShowProgress(unchecked((GratingNr)(-1)), VM.DesiredCenterWavelength.Value);
        }

        private void moveGratingShowProgress(GratingNr aGratingNr, double aWavelength)
        {
            try
            {
                var wavelengthString = aWavelength.ToStringInvariant("F3") + "nm";
                var msg = "Moving to " + wavelengthString;
                if (aGratingNr != unchecked((GratingNr)(-1)))
                {
                    msg = $"Moving to Grating {aGratingNr} at {wavelengthString}";
                }

                // Assigned inside the progress callback and read after the progress call returns;
                // if nothing was assigned, lastRealizedCenterWavelength becomes null and the gamma
                // command is disabled.
                GratingPosition currentPos = null;
                ProgressHelper.ShowCatchOCE(msg, async _ =>
                {
                    currentPos = await spectrographProxy.MoveGratingToPosition(aGratingNr, new Wavelength(aWavelength));
                    await this.readAndUpdateCurrentCenterWavelength();
                });
                // Recomputes the marker because the x axis may have changed with the move.
                this.updateHighlightMarker();

                this.lastRealizedCenterWavelength = currentPos?.SpectrographPosition.CenterWavelength;
            }
            catch (FaultException<MoveToPositionNotPossibleException> exp)
            {
                DialogHelper.ShowWarning(exp.Detail.Message, "ElvoTra Warning");
            }
        }

        /// <summary>
        /// Sets both the analysis pixel window and the graph marker. The default window is 700
        /// divided by the pixel width in µm, so 14 µm gives 50 pixels and target pixel 1024 yields
        /// 999..1049; a fixed-grating line uses its own pixel and twice its PixelRange instead.
        /// </summary>
        private void updateHighlightMarker()
        {
            if (!LicenseProvider.SupportLicenseAvailable)
            {
                return;
            }

            var pixelpos = getDesiredCCDPixelPosition();
            var pixelsize = ccdClient.SensorInfo.PixelSizeX_um;
            double maskSize_nm = 700.0 / pixelsize;

            if (VM.FixedGratingVM is not null)
            {
                if (VM.FixedGratingVM.SelectedEmissionLine == null)
                {
                    return;
                }
                var selectedLine = VM.FixedGratingVM.SelectedEmissionLine.EmissionLineInfo;
                pixelpos = selectedLine.PixelPosition;
                maskSize_nm = selectedLine.PixelRange * 2;
            }

            // Clearing the history keeps the standard deviation from mixing peaks from the old
            // window.
            this.lastPeakPositions = new double[0];
            this.analysisPixelRange = new DoubleRange(pixelpos - maskSize_nm / 2, pixelpos + maskSize_nm / 2);


            double markerPosition = pixelpos;
            double markerSize = maskSize_nm;
            // On a wavelength axis the marker sits at Order × working wavelength, and its width is
            // the pixel count times the spacing of the first two axis points, such as 50 × 0.05 nm
            // = 2.5 nm; a fixed grating takes the axis value at its line pixel instead.
            if (ccdSpectrum.XUnit is not SpectrumDisplayXUnit.Pixel)
            {
                markerPosition = VM.Order * VM.WorkingWavelength.Value;
                var screenXAxis = ccdSpectrum.SpectrographXWavelengths;
                if (screenXAxis != null && screenXAxis.Length > 1)
                {
                    var wavelengthPerPixel = screenXAxis[1] - screenXAxis[0];
                    markerSize = maskSize_nm * wavelengthPerPixel;
                    if (VM.FixedGratingVM is not null)
                    {
                        markerPosition = screenXAxis[pixelpos];
                    }
                }
                else
                {
                    // We don't know the pixel size. A good guess is that it is 4nm with a 600 lines/mm grating and continues to decrease with grating lines.
                    markerSize = 4f;
                }
            }

            var markerRange = new DoubleRange(markerPosition - markerSize / 2, markerPosition + markerSize / 2);
            // The mask holds only the current range, so the old one is cleared first.
            this.highlightRange.ClearMask();
            this.highlightRange.SetMaskRange(markerRange);
        }

        private void readAndUpdateCurrentCenterWavelengthShowProgress()
        {
            ProgressHelper.ShowCatchOCE("Reading Center Wavelength", async _ =>
            {
                await readAndUpdateCurrentCenterWavelength();
            });
        }

        /// <summary>
        /// Shows the current center wavelength and refreshes the spectrum x axis so both follow the
        /// grating position.
        /// </summary>
        private async Task readAndUpdateCurrentCenterWavelength()
        {
            var gratingPosition = await spectrographProxy.GetCurrentPosition();
            VM.CurrentCenterWavelength.Value = gratingPosition.SpectrographPosition.CenterWavelength.Value;
            await this.updateCCDSpectrumXAxis();
        }

        /// <summary>
        /// Setting a different value fires the working wavelength handler, which moves; picking the
        /// same value calls the move directly, so a repeated pick still moves.
        /// </summary>
        private void setWorkingWavelength(WavelengthVM aVM)
        {
            if (VM.WorkingWavelength.Value != aVM.Wavelength)
            {
                VM.WorkingWavelength.Value = aVM.Wavelength;
            }
            else
            {
                this.calculateDesiredCenterWavelengthAndMoveShowProgress();
            }
        }

        /// <summary>
        /// Skips analysis and clears the text without a license, without a window or x data, or
        /// when the window extends past either end of the data.
        /// </summary>
        private void updateAnalysis(double[] aXData, float[] aYData)
        {
            if (!LicenseProvider.SupportLicenseAvailable || this.analysisPixelRange == null || aXData == null || (this.analysisPixelRange.Min < 0 || this.analysisPixelRange.Max > aXData.Length - 1))
            {
                VM.PeakAnalysisInfo = null;
                return;
            }
            try
            {
                var result = SpectrumEvaluationFunctions.CalculatePeak(aYData, this.analysisPixelRange, SpectrumEvaluationFunctions.LocalNoiseCalculator_MedianNoiseOverCompleteSpectrum);
                var peakPosition = result.CenterOfMass;
                // UHTS uses the sub-pixel peak position; other types use the center of mass.
                if (this.spectrographType == SpectrographAccessor.ElvoTraType.UHTS)
                {
                    peakPosition = result.SubPixelPeakPosition;
                }
                // Converts the fractional pixel index into an x value for display in nm.
                var peakValue = ValueMapping.MapArrayValueFromIndex(aXData, peakPosition);

                // Keeps a rolling history of at most 10 positions, newest first; the standard
                // deviation is taken over these, in pixels.
                this.lastPeakPositions = this.lastPeakPositions.Prepend((double)peakPosition).Take(10).ToArray();
                double standardDeviation = MathStatistics.StandardDeviation(this.lastPeakPositions.ToArray());
                VM.PeakAnalysisInfo = "Peak: Position = " + peakPosition.ToStringInvariant("F3") + "px / " + peakValue.ToStringInvariant("F3") + "nm - StdDev = " + standardDeviation.ToStringInvariant("F3") + "px - Width = " + result.SubPixelPeakWidth.ToStringInvariant("F3") + "px";
            }
            catch (SpectrumEvaluationException expt)
            {
                VM.PeakAnalysisInfo = "Peak: " + expt.Message;
            }
        }

        /// <summary>
        /// Runs the encoder readout loop under a progress dialog until the dialog is cancelled.
        /// </summary>
        private void uhtsHarmonicDriveReadoutTest(IUHTSSetup aUHTSSetup)
        {
            if (this.VM.UHTSVM == null)
            {
                return;
            }

            ProgressHelper.ShowCatchOCE("Doing Rotation Encoder Readout Test", (progress, ct) => performHarmonicDriveEncoderReadingTest(aUHTSSetup, progress, ct));
        }

        /// <summary>
        /// Reads the encoder repeatedly until cancelled and counts readings with a non-zero error
        /// state as failures. The failure rate is readings per failure, so 200 readings with 4
        /// failures give "1/50.00"; with no failures it shows " - ". The final text goes to the VM
        /// after the loop ends.
        /// </summary>
        private async Task performHarmonicDriveEncoderReadingTest(IUHTSSetup uhtsSetup, ICombinedProgress aProgress, CancellationToken aCancelToken)
        {
            int readCounter = 0;
            int failCounter = 0;
            string resultText = string.Empty;

            while (aCancelToken.IsCancellationRequested == false)
            {
                var reading = await uhtsSetup.GetCurrentRotationEncoderReading();

                readCounter++;
                if (reading.EncoderErrorState != 0)
                {
                    failCounter++;
                }
                var failRateString = " - ";
                if (failCounter > 0)
                {
                    failRateString = "1/" + ((float)readCounter / (float)failCounter).ToStringInvariant("f2");
                }
                resultText = $"Readings: {readCounter}, Failures: {failCounter}, Failure Rate: {failRateString}";
                resultText += Environment.NewLine + $"Last Reading Value: {reading.RawEncoderValue}";
                aProgress.DetailText.Report(resultText);
            }

            if (VM.UHTSVM != null)
            {
                VM.UHTSVM.RotationEncoderReadingTestFeedback = resultText;
            }
        }
    }
}
