/*
 * Collects calibration spectra from a CCD camera and finds the emission-line peaks in them, using
 * a collection routine picked for the spectrograph type. MeasureAndEvaluate builds a collector
 * whose private constructor does three things: it checks the calibration strategy against the
 * spectrograph info type, builds a spectrum provider from an integration-time optimizer and an
 * accumulation strategy, and stores one routine in SpectrumCollectionTask. MeasureAndEvaluate then
 * runs that routine with the cancellation token and progress handler. The UHTS and Acton routines
 * move the grating through the calibration proxy to each computed position and evaluate one peak
 * per spectrum. The fixed-grating routine evaluates every line of the group in one spectrum taken
 * at the current position. Evaluation failures are stored as spectra that carry the exception, and
 * three public helpers reuse the same move, measure and evaluate steps.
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
using ElvoTra.SpectrumEvaluation;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    public class CalibrationSpectraCollector
    {
        /// <summary>
        /// Calibration service used by the instance routines to move the grating, read pixel
        /// wavelengths and query the current position.
        /// </summary>
        private readonly ISpectrographCalibration CalibrationProxy;
        /// <summary>
        /// Read only by the fixed-grating routine, which casts its LineInfos to
        /// EmissionLineInfoFixed.
        /// </summary>
        private readonly CalibrationGroup CalibrationGroup;
        /// <summary>
        /// The one collection routine chosen in the constructor; it takes the cancellation token
        /// and progress callback and yields the evaluated spectra.
        /// </summary>
        private readonly Func<CancellationToken, Action<CalibrationProgress>, Task<List<CalibrationSpectrumBase>>> SpectrumCollectionTask;

        /// <summary>
        /// Because this method is async, an ArgumentException or NotImplementedException from the
        /// constructor's strategy check surfaces as a faulted task when awaited, not as a
        /// synchronous throw. The background spectrum may be null and is handed unchanged to the
        /// spectrum provider.
        /// </summary>
        internal static async Task<IEnumerable<CalibrationSpectrumBase>> MeasureAndEvaluate(Grating aGrating, CalibrationGroup aCalibrationGroup, SpectrographInfoBase aSpectrographInfo, CCDClient aCCDClient, IEnumerable<float> aInGaAsBackgroundSpectrumOrNull, ISpectrographCalibration calibrationProxy, Action<CalibrationProgress> aProgressHandler, CancellationToken ct)
        {
            var calibrationSpectra = new CalibrationSpectraCollector(aGrating, aCalibrationGroup, aSpectrographInfo, aCCDClient, calibrationProxy, aInGaAsBackgroundSpectrumOrNull);
            var measurementTask = calibrationSpectra.SpectrumCollectionTask;
            return await measurementTask(ct, aProgressHandler);
        }

        private CalibrationSpectraCollector(Grating aGrating, CalibrationGroup calibrationGroup, SpectrographInfoBase spectrographInfo, CCDClient ccdClient, ISpectrographCalibration calibrationProxy, IEnumerable<float> InGaAsBackgroundSpectrumOrNull)
        {
            // Runs before any sensor info is read, so a mismatched info type fails before any
            // camera or proxy object is built.
            ThrowWhenCalibrationStrategyDoesNotMatchSpectrographInfoType(spectrographInfo);
            CalibrationProxy = calibrationProxy;
            CalibrationGroup = calibrationGroup;

            // Fallback that returns a faulted task instead of throwing. It stays in place only if
            // no branch below replaces it, for example a UHTS/Acton info type whose strategy is
            // neither UHTS nor Acton.
            SpectrumCollectionTask = (ct, progress) => { return Task.FromException<List<CalibrationSpectrumBase>>(new NotImplementedException("No Spectra Collection method defined for Spectrograph Type " + spectrographInfo.SpectrometerType + " (" + spectrographInfo.DisplayName + ")")); };

            // Wraps the camera acquisition as a GetSpectrumWithTime delegate; both branches pass
            // that delegate to their spectrum provider.
            var getSpectrumWithTime = new GetSpectrumForCalibrationFromCCDClient(ccdClient);
            // Pixel counts and micrometre pixel sizes of the sensor define the pixel-to-distance
            // conversion; its Pixels count is later used to place calibration positions on the
            // chip.
            IOpticalRangeToPixelConversion ccdPixelConverter = new ElvoTra.SpectrographMath.CCDChip_PixelToDistanceConverter(new ElvoTra.SpectrographMath.CCDPixelsInfos(ccdClient.SensorInfo.PixelsX, ccdClient.SensorInfo.PixelsY, ccdClient.SensorInfo.PixelSizeX_um, ccdClient.SensorInfo.PixelSizeY_um));

            if (spectrographInfo is UHTSAndActonInfoBase uhtsAndActonSpectrographInfo)
            {
                // The task is created here and only awaited inside the UHTS or Acton routine; both
                // lambdas below capture this same task instance.
                Task<IEnumerable<CenterWavelengthForEmissionLineAtPixel>> CalibrationPositionsTask = GetCalibrationPositions(uhtsAndActonSpectrographInfo, aGrating, calibrationGroup, CalibrationProxy, ccdPixelConverter);
                // Gets a 15-second time span plus the spectrograph's optimal and maximum CCD
                // counts. Its MaximumAcceptablePeakHeight becomes the peak-height limit passed to
                // evaluation.
                var integrationTimeOptimizer = new OptimizeIntegrationTimeForOptimalPeakHeight(TimeSpan.FromSeconds(15), (float)uhtsAndActonSpectrographInfo.AutoIntensityOptimalCCDCts, (float)uhtsAndActonSpectrographInfo.AutoIntensityMaxCCDCts);
                // Cosmic-ray spikes are removed from each single spectrum before the spectra are
                // summed.
                var accumulationStrategy = new RemoveCosmicsFromSpectraThenAccumulate();
                // UHTS and Acton always use 3 accumulations, independent of the spectrograph info.
                var SpectrumProvider = new SpectrumProviderWithIntegrationTimeOptimizer(getSpectrumWithTime.GetSpectrumWithTime, 3, accumulationStrategy, InGaAsBackgroundSpectrumOrNull, integrationTimeOptimizer);

                // Single-mode and multi-mode UHTS share one collection routine.
                if (spectrographInfo.CalibrationStrategy == CalibrationStrategy.UHTS_SingleMode || 
                    spectrographInfo.CalibrationStrategy == CalibrationStrategy.UHTS_MultiMode)
                {
                    // The return skips the Acton check; the lambda captures the grating number,
                    // position task and provider for the later call.
                    SpectrumCollectionTask = (ct, progress) => CollectAndEvaluate_SpectraForUHTSCalibration(aGrating.GratingNumber, CalibrationPositionsTask, SpectrumProvider, integrationTimeOptimizer.MaximumAcceptablePeakHeight, ct, progress);
                    return;
                }
                else if (spectrographInfo.CalibrationStrategy == CalibrationStrategy.Acton)
                {
                    SpectrumCollectionTask = (ct, progress) => CollectAndEvaluate_SpectraForActonCalibration(aGrating.GratingNumber, CalibrationPositionsTask, SpectrumProvider, integrationTimeOptimizer.MaximumAcceptablePeakHeight, ct, progress);
                    return;
                }                
            }
            else if (spectrographInfo is FixedInfo fixedInfo)
            {
                // Defaults from the fixed spectrograph; both values are replaced below when Raman
                // lines are present.
                int numberOfAccumulations = fixedInfo.NumberOfAccumulations;
                float autoIntensityMaxCCDCts = (float)fixedInfo.AutoIntensityMaxCCDCts;
                // Non-Raman fixed lines locate the peak by centre of mass.
                EvaluationResultToDetectedPeakInfoConverter evaluationConverter = SpectrumPeakEvaluationResultExtension.ToDetectedPeakInfo_UsingCenterOfMass;

                // Once any line is a Raman line, the Cast below requires every line in the group
                // to be EmissionLineInfoFixedRaman, because Cast enumerates all of them.
                var containsRamanLines = calibrationGroup.LineInfos.Any(x => x is EmissionLineInfoFixedRaman);
                if (containsRamanLines)
                {
                    (numberOfAccumulations, autoIntensityMaxCCDCts) = AccumulationsAndMaxCCDCountsForRamanCalibration(calibrationGroup.LineInfos.Cast<EmissionLineInfoFixedRaman>(), desiredAccumulations: 3, desiredCCDCountsForSmallestPeak: 50, maxCCDCounts: 1500);
                    // Raman peaks are located at their local maximum instead of by centre of mass.
                    evaluationConverter = SpectrumPeakEvaluationResultExtension.ToDetectedPeakInfo_UsingLocalMaximum;
                }

                // Optimizes the integration time against the absolute maximum count, which is
                // either the fixed info's value or the Raman-derived value.
                var integrationTimeOptimizer = new OptimizeIntegrationTimeForAbsoluteMaximumPeakHeight(TimeSpan.FromSeconds(15), autoIntensityMaxCCDCts);
                // Accumulation drops the highest pixel values before summing, so fixed gratings do
                // not use the cosmic-removal strategy used above.
                var accumulationStrategy = new Accumulate_Spectra_without_Highest_Pixel_Values();
                var SpectrumProvider = new SpectrumProviderWithIntegrationTimeOptimizer(getSpectrumWithTime.GetSpectrumWithTime, numberOfAccumulations, accumulationStrategy, InGaAsBackgroundSpectrumOrNull, integrationTimeOptimizer);

                // The fixed routine needs no position task, because it measures at the grating's
                // current position.
                SpectrumCollectionTask = (ct, progress) => CollectAndEvaluate_SpectrumForFixedGratingCalibration(SpectrumProvider, integrationTimeOptimizer.MaximumAcceptablePeakHeight, evaluationConverter, ct, progress);
            }
        }

        /// <summary>
        /// UHTS single or multi mode needs UHTSInfo, Polynom_Fitting needs FixedInfo, and Acton
        /// needs ActonInfo. Any other strategy throws NotImplementedException. The constructor's
        /// branching instead tests the broader UHTSAndActonInfoBase type.
        /// </summary>
        private static void ThrowWhenCalibrationStrategyDoesNotMatchSpectrographInfoType(SpectrographInfoBase spectrographInfo)
        {
            switch (spectrographInfo.CalibrationStrategy)
            {
                case CalibrationStrategy.UHTS_MultiMode:
                case CalibrationStrategy.UHTS_SingleMode:
                    if (!(spectrographInfo is UHTSInfo))
                        throw new ArgumentException("Spectrograph Info (" + spectrographInfo.GetType().Name + ") does not match Calibration Strategy (" + spectrographInfo.CalibrationStrategy + ")");
                    break;
                case CalibrationStrategy.Polynom_Fitting:
                    if (!(spectrographInfo is FixedInfo))
                        throw new ArgumentException("Collect and evaluate Spectra for Fixed Grating must have Polynom Fitting Strategy");
                    break;
                case CalibrationStrategy.Acton:
                    if(!(spectrographInfo is ActonInfo))
                        throw new ArgumentException("Spectrograph Info (" + spectrographInfo.GetType().Name + ") does not match Calibration Strategy (" + spectrographInfo.CalibrationStrategy + ")");
                    break;
                default:
                    throw new NotImplementedException($"Cannot collect and evaluate Spectra for unknown Calibration Strategy: {spectrographInfo.CalibrationStrategy} of Spectrograph {spectrographInfo.SpectrometerType} ({spectrographInfo.DisplayName})");
            }
        }

        /// <summary>
        /// Scales the count limit so the weakest Raman line reaches the desired counts. Example:
        /// with 50 desired counts and strengths 2 to 10, the limit is 50/2*10 = 250, which is at
        /// most 1500, so the result is (3, 250). With strengths 1 to 100 the limit is 5000, which
        /// exceeds 1500, so the result is (ceil(3*5000/1500) = 10, 1500). The input is non-empty
        /// here, because the caller only calls it after Any found a Raman line.
        /// </summary>
        private static (int numberOfAccumulations, float maxIntensityCTS) AccumulationsAndMaxCCDCountsForRamanCalibration(IEnumerable<EmissionLineInfoFixedRaman> ramanLinesToCalibrate, int desiredAccumulations, float desiredCCDCountsForSmallestPeak, float maxCCDCounts)
        {
            double minimumSignalStrength = ramanLinesToCalibrate.Min(x => x.SignalStrength);
            double maximumSignalStrength = ramanLinesToCalibrate.Max(x => x.SignalStrength);

            // Computed in double because the signal strengths are double, then narrowed to float.
            float autoIntensityMaxCCDCts_ForRamanCalibration = (float)(desiredCCDCountsForSmallestPeak / minimumSignalStrength * maximumSignalStrength);
            if (autoIntensityMaxCCDCts_ForRamanCalibration > maxCCDCounts)
            {
                // When the limit is capped, accumulations grow by the same ratio, so the summed
                // signal of the weakest line still matches the target.
                int numberOfAccumulations = (int)Math.Ceiling(desiredAccumulations * autoIntensityMaxCCDCts_ForRamanCalibration / maxCCDCounts);
                return (numberOfAccumulations, maxCCDCounts);
            }
            return (desiredAccumulations, autoIntensityMaxCCDCts_ForRamanCalibration);
        }

        /// <summary>
        /// Spreads NumberOfPositionsOnCCDChip pixel positions over the chip, keeping the border
        /// fraction (0 to 1) unused, then resolves each to a grating centre wavelength per emission
        /// line through the calibration service.
        /// </summary>
        private static Task<IEnumerable<CenterWavelengthForEmissionLineAtPixel>> GetCalibrationPositions(UHTSAndActonInfoBase spectrographInfo, Grating aGrating, CalibrationGroup calibrationGroup, ISpectrographCalibration calibrationProxy, IOpticalRangeToPixelConversion ccdPixelConverter)
        {
            return CenterWavelengthForEmissionLineAtPixel.GetCalibrationPositions(CalibrationPositionsOnCCDChip.GetPixelPositionsForCalibration(spectrographInfo.NumberOfPositionsOnCCDChip, spectrographInfo.UnusedBorderPercent0To1, ccdPixelConverter.Pixels.Count()).ToList(),
                                                                                  calibrationGroup.LineInfos, aGrating, calibrationProxy, ccdPixelConverter);
        }

        /// <summary>
        /// For each position it checks for cancellation, moves the grating, reads the pixel
        /// wavelengths there and takes an optimized spectrum aimed at the line's wavelength. It
        /// then evaluates the peak in the search range, using median noise over the whole spectrum
        /// and centre of mass.
        /// </summary>
        private async Task<List<CalibrationSpectrumBase>> CollectAndEvaluate_SpectraForUHTSCalibration(GratingNr gratingNumber, Task<IEnumerable<CenterWavelengthForEmissionLineAtPixel>> CalibrationPositionsTask, SpectrumProviderWithIntegrationTimeOptimizer SpectrumProvider, double maximumAllowedPeakHeight, CancellationToken cancelToken, Action<CalibrationProgress> aProgressHandler)
        {
            List<CenterWavelengthForEmissionLineAtPixel> CalibrationPositions = (await CalibrationPositionsTask).ToList();
            var SpectraList = new List<CalibrationSpectrumUHTS>();

            foreach (var calibrationPosition in CalibrationPositions)
            {
                // Cancellation is checked only between positions; within one position only the
                // provider receives the token.
                cancelToken.ThrowIfCancellationRequested();

                var currentPosition = await CalibrationProxy.MoveGratingToPosition(gratingNumber, calibrationPosition.CenterWavelength);
                var wavelengthsAtCurrentPosition = await CalibrationProxy.GetPixelWavelengthsForPosition(currentPosition);

                CalibrationSpectrumUHTS calibrationSpectrum = null;

                try
                {                   
                    // The target wavelength is the emission line's own wavelength, restricted to
                    // the line's pixel search range.
                    var resultWithIntegrationTime = await SpectrumProvider.GetSpectrumAtOptimizedTime(calibrationPosition.EmissionLine.Wavelength, calibrationPosition.PeakSearchRange_Pixels, cancelToken);
                    var evaluationResult = resultWithIntegrationTime.EvaluateCalibrationSpectrumWithinRange(calibrationPosition.PeakSearchRange_Pixels, maximumAllowedPeakHeight, SpectrumEvaluationFunctions.LocalNoiseCalculator_MedianNoiseOverCompleteSpectrum).ToDetectedPeakInfo_UsingCenterOfMass();

                    calibrationSpectrum = MakeUHTSCalibrationSpectrumWithEvaluation(resultWithIntegrationTime, wavelengthsAtCurrentPosition, currentPosition, calibrationPosition, evaluationResult);
                }
                catch (SpectrumEvaluationException evaluationException)
                {
                    calibrationSpectrum = MakeUHTSCalibrationSpectrumWithException(evaluationException.SpectrumToEvaluate, currentPosition, calibrationPosition, wavelengthsAtCurrentPosition, evaluationException);
                    // The finally block still runs before the break leaves the loop, so the failed
                    // spectrum is logged, stored and reported, and all remaining positions are
                    // skipped.
                    break;
                }
                finally
                {
                    // Null only when a non-evaluation exception, such as cancellation, left the
                    // try before assignment; nothing is stored then, and the exception propagates.
                    if (calibrationSpectrum != null)
                    {
                        Logger.Instance.Log($"CWL {calibrationPosition.CenterWavelength} for Emission-Line {calibrationPosition.EmissionLine.Wavelength} @ Pixel {calibrationPosition.LineAtPixel}: Integration Time {calibrationSpectrum.IntegrationTime}", LogLevel.Debug);
                        SpectraList.Add(calibrationSpectrum);
                        // Progress counts collected spectra against all positions, so after a
                        // break the count stays below the total.
                        aProgressHandler(new CalibrationProgress(SpectraList.Count, CalibrationPositions.Count, calibrationSpectrum));
                    }
                }                
            }
            // Converted to the base type because the shared routine signature returns
            // List<CalibrationSpectrumBase>.
            return SpectraList.Cast<CalibrationSpectrumBase>().ToList();
        }

        /// <summary>
        /// Pairs each pixel's wavelength value with the spectrum and builds the UHTS line info. The
        /// emission line and spectrograph position are down-cast with as to their UHTS types.
        /// </summary>
        private static CalibrationSpectrumUHTS MakeUHTSCalibrationSpectrumWithEvaluation(SpectrumWithIntegrationTime spectrumWithTime, IEnumerable<Wavelength> wavelengthsAtCurrentPosition, GratingPosition aGratingPosition, CenterWavelengthForEmissionLineAtPixel calibrationPosition, DetectedPeakInfo evaluationResult)
        {
            var spectrumWithWavelengths = new CCDSpectrumWithWavelengths(wavelengthsAtCurrentPosition.Select(wl => wl.Value), spectrumWithTime.Spectrum);
            var calibrationLineInfo = EmissionLineForCalibration.EmissionLineForUHTSCalibration(calibrationPosition.EmissionLine as EmissionLineInfoUHTS, calibrationPosition.LineAtPixel, calibrationPosition.PeakSearchRange_Pixels);
            return new CalibrationSpectrumUHTS(spectrumWithWavelengths, spectrumWithTime.IntegrationTime, aGratingPosition.SpectrographPosition as UHTSSpectrographPosition, calibrationLineInfo, evaluationResult);
        }

        /// <summary>
        /// Uses the spectrum and integration time carried by the exception, no peak info, and
        /// stores the exception itself in the result.
        /// </summary>
        private static CalibrationSpectrumUHTS MakeUHTSCalibrationSpectrumWithException(IReadOnlyList<float> aSpectrum, GratingPosition aGratingPosition, CenterWavelengthForEmissionLineAtPixel calibrationPosition, IEnumerable<Wavelength> wavelengthsAtCurrentPosition, SpectrumEvaluationException aException)
        {
            var spectrumWithWavelengths = new CCDSpectrumWithWavelengths(wavelengthsAtCurrentPosition.Select(wl => wl.Value), aSpectrum);
            var calibrationLineInfo = EmissionLineForCalibration.EmissionLineForUHTSCalibration(calibrationPosition.EmissionLine as EmissionLineInfoUHTS, calibrationPosition.LineAtPixel, calibrationPosition.PeakSearchRange_Pixels);
            return new CalibrationSpectrumUHTS(spectrumWithWavelengths, aException.SpectrumIntegrationTime, aGratingPosition.SpectrographPosition as UHTSSpectrographPosition, calibrationLineInfo, null, aException);
        }

        /// <summary>
        /// Measures once without moving the grating. The integration time is optimized over the
        /// whole chip, then every fixed line is evaluated within PixelPosition ± PixelRange using
        /// median noise inside that range.
        /// </summary>
        private async Task<List<CalibrationSpectrumBase>> CollectAndEvaluate_SpectrumForFixedGratingCalibration(SpectrumProviderWithIntegrationTimeOptimizer SpectrumProvider, double maximumAllowedPeakHeight, EvaluationResultToDetectedPeakInfoConverter evaluationConverter, CancellationToken cancelToken, Action<CalibrationProgress> aProgressHandler)
        {
            var linesInSpectrum = CalibrationGroup.LineInfos.Cast<EmissionLineInfoFixed>();
            CalibrationSpectrumFixedGrating calibrationSpectrum = null;

            // This single check is the only cancellation point apart from the token passed to the
            // provider.
            cancelToken.ThrowIfCancellationRequested();

            var wavelengthsAtCurrentPosition = await CalibrationProxy.GetPixelWavelengthsAtCurrentPosition();
            var CurrentPosition = await CalibrationProxy.GetCurrentPosition();
            // Covers every pixel: 1024 wavelengths give the range 0 to 1023.
            DoubleRange calibrationPixelRange = new DoubleRange(0, wavelengthsAtCurrentPosition.Count() - 1);

            try
            {
                // Aims at the current centre wavelength, because one spectrum has to serve all
                // lines.
                var resultWithIntegrationTime = await SpectrumProvider.GetSpectrumAtOptimizedTime(CurrentPosition.SpectrographPosition.CenterWavelength, calibrationPixelRange, cancelToken);

                // Example: a line at pixel 500 with range 8 is evaluated over 492 to 508. ToList
                // forces evaluation inside the try, so one failing line's
                // SpectrumEvaluationException discards the peaks of all lines.
                var evaluationResult = linesInSpectrum.Select(lineInfo => new DoubleRange(lineInfo.PixelPosition - lineInfo.PixelRange, lineInfo.PixelPosition + lineInfo.PixelRange))
                                                      .Select(evaluationRange => resultWithIntegrationTime.EvaluateCalibrationSpectrumWithinRange(evaluationRange, maximumAllowedPeakHeight, SpectrumEvaluationFunctions.LocalNoiseCalculator_MedianNoiseInRange))
                                                      .Select(evaluationResult => evaluationConverter(evaluationResult))
                                                      .ToList();

                // Zip pairs lines and results by order, which holds because both come from the
                // same LineInfos sequence.
                var peakInfoFromCalibSpectrumList = linesInSpectrum.Zip(evaluationResult, (lineInfo, peakInfo) => new PeakInfoFromCalibSpectrumFixed(lineInfo, CurrentPosition.SpectrographPosition, peakInfo, lineInfo.PixelPosition));

                var calibrationSpectrumWithWavelengths = new CCDSpectrumWithWavelengths(wavelengthsAtCurrentPosition.Select(wl => wl.Value), resultWithIntegrationTime.Spectrum);
                calibrationSpectrum = new CalibrationSpectrumFixedGrating(calibrationSpectrumWithWavelengths, resultWithIntegrationTime.IntegrationTime, peakInfoFromCalibSpectrumList);
            }
            catch (SpectrumEvaluationException evaluationException)
            {
                var calibrationSpectrumWithWavelengths = new CCDSpectrumWithWavelengths(wavelengthsAtCurrentPosition.Select(wl => wl.Value), evaluationException.SpectrumToEvaluate);
                // On failure the single stored spectrum has an empty peak list and carries the
                // exception.
                calibrationSpectrum = new CalibrationSpectrumFixedGrating(calibrationSpectrumWithWavelengths, evaluationException.SpectrumIntegrationTime, Enumerable.Empty<PeakInfoFromCalibSpectrumFixed>(), evaluationException);
            }
            finally
            {
                // Progress is always 1 of 1, because the fixed routine yields exactly one
                // spectrum.
                if (calibrationSpectrum != null)
                {
                    aProgressHandler(new CalibrationProgress(1, 1, calibrationSpectrum));
                    Logger.Instance.Log($"Integration Time {calibrationSpectrum.IntegrationTime}", LogLevel.Debug);
                }
            }
            // Reached only when the spectrum was built; any other exception has already propagated
            // out of the finally.
            return new CalibrationSpectrumFixedGrating[] { calibrationSpectrum }.Cast<CalibrationSpectrumBase>().ToList();
        }

        /// <summary>
        /// Same loop as the UHTS routine, but the peak is taken at its local maximum and Acton
        /// spectra are built. Progress is reported after the try block, so the iteration that
        /// breaks on an evaluation failure stores its spectrum without a progress call.
        /// </summary>
        private async Task<List<CalibrationSpectrumBase>> CollectAndEvaluate_SpectraForActonCalibration(GratingNr gratingNumber, Task<IEnumerable<CenterWavelengthForEmissionLineAtPixel>> CalibrationPositionsTask, SpectrumProviderWithIntegrationTimeOptimizer SpectrumProvider, double maximumAllowedPeakHeight, CancellationToken cancelToken, Action<CalibrationProgress> aProgressHandler)
        {
            List<CenterWavelengthForEmissionLineAtPixel> CalibrationPositions = (await CalibrationPositionsTask).ToList();
            var SpectraList = new List<CalibrationSpectrumBase>();

            foreach (var calibrationPosition in CalibrationPositions)
            {
                cancelToken.ThrowIfCancellationRequested();

                var currentPosition = await CalibrationProxy.MoveGratingToPosition(gratingNumber, calibrationPosition.CenterWavelength);
                var wavelengthsAtCurrentPosition = await CalibrationProxy.GetPixelWavelengthsForPosition(currentPosition);

                CalibrationSpectrumActon calibrationSpectrum = null;

                try
                {                    
                    var resultWithIntegrationTime = await SpectrumProvider.GetSpectrumAtOptimizedTime(calibrationPosition.EmissionLine.Wavelength, calibrationPosition.PeakSearchRange_Pixels, cancelToken);
                    var evaluationResult = resultWithIntegrationTime.EvaluateCalibrationSpectrumWithinRange(calibrationPosition.PeakSearchRange_Pixels, maximumAllowedPeakHeight, SpectrumEvaluationFunctions.LocalNoiseCalculator_MedianNoiseOverCompleteSpectrum).ToDetectedPeakInfo_UsingLocalMaximum();

                    calibrationSpectrum = MakeActonCalibrationSpectrumWithEvaluation(resultWithIntegrationTime, wavelengthsAtCurrentPosition, currentPosition, calibrationPosition, evaluationResult);
                }
                catch (SpectrumEvaluationException evaluationException)
                {
                    calibrationSpectrum = MakeActonCalibrationSpectrumWithException(evaluationException.SpectrumToEvaluate, currentPosition, calibrationPosition, wavelengthsAtCurrentPosition, evaluationException);
                    // Leaves the loop after the finally block has stored the failed spectrum,
                    // skipping all later positions and the progress report below.
                    break;
                }
                finally
                {
                    if (calibrationSpectrum != null)
                    {
                        Logger.Instance.Log($"CWL {calibrationPosition.CenterWavelength} for Emission-Line {calibrationPosition.EmissionLine.Wavelength} @ Pixel {calibrationPosition.LineAtPixel}: Integration Time {calibrationSpectrum.IntegrationTime}", LogLevel.Debug);

                        SpectraList.Add(calibrationSpectrum);
                    }
                }
                // Runs once per completed iteration with the spectrum just collected; a
                // non-evaluation exception propagates before this line.
                aProgressHandler(new CalibrationProgress(SpectraList.Count, CalibrationPositions.Count, calibrationSpectrum));
            }
            return SpectraList;
        }

        /// <summary>
        /// Unlike the UHTS builder, the spectrograph position is passed on without a down-cast;
        /// only the emission line is cast to EmissionLineInfoActon.
        /// </summary>
        private static CalibrationSpectrumActon MakeActonCalibrationSpectrumWithEvaluation(SpectrumWithIntegrationTime spectrumWithTime, IEnumerable<Wavelength> wavelengthsAtCurrentPosition, GratingPosition aGratingPosition, CenterWavelengthForEmissionLineAtPixel calibrationPosition, DetectedPeakInfo evaluationResult)
        {
            var spectrumWithWavelengths = new CCDSpectrumWithWavelengths(wavelengthsAtCurrentPosition.Select(wl => wl.Value), spectrumWithTime.Spectrum);
            var calibrationLineInfo = EmissionLineForCalibration.EmissionLineForActonCalibration(calibrationPosition.EmissionLine as EmissionLineInfoActon, calibrationPosition.LineAtPixel, calibrationPosition.PeakSearchRange_Pixels);
            return new CalibrationSpectrumActon(spectrumWithWavelengths, spectrumWithTime.IntegrationTime, aGratingPosition.SpectrographPosition, calibrationLineInfo, evaluationResult);
        }

        /// <summary>
        /// Failure variant: spectrum and integration time come from the exception, and the peak
        /// info is null.
        /// </summary>
        private static CalibrationSpectrumActon MakeActonCalibrationSpectrumWithException(IReadOnlyList<float> aSpectrum, GratingPosition aGratingPosition, CenterWavelengthForEmissionLineAtPixel calibrationPosition, IEnumerable<Wavelength> wavelengthsAtCurrentPosition, SpectrumEvaluationException aException)
        {
            var spectrumWithWavelengths = new CCDSpectrumWithWavelengths(wavelengthsAtCurrentPosition.Select(wl => wl.Value), aSpectrum);
            var calibrationLineInfo = EmissionLineForCalibration.EmissionLineForActonCalibration(calibrationPosition.EmissionLine as EmissionLineInfoActon, calibrationPosition.LineAtPixel, calibrationPosition.PeakSearchRange_Pixels);
            return new CalibrationSpectrumActon(spectrumWithWavelengths, aException.SpectrumIntegrationTime, aGratingPosition.SpectrographPosition, calibrationLineInfo, null, aException);
        }

        /// <summary>
        /// Asks for a single pixel position at the chip centre; with 1340 pixels that is 670.0.
        /// Each line is then resolved to the centre wavelength that puts it there.
        /// </summary>
        public static async Task<IEnumerable<CenterWavelengthForEmissionLineAtPixel>> GetEmissionLinesAtCenterPositions(Grating aGrating, CalibrationGroup calibrationGroup, ISpectrographCalibration calibrationProxy, IOpticalRangeToPixelConversion ccdPixelConverter)
        {
            return await CenterWavelengthForEmissionLineAtPixel.GetCalibrationPositions(new double[] { ccdPixelConverter.Pixels.Count() / 2d }.ToList(), calibrationGroup.LineInfos, aGrating, calibrationProxy, ccdPixelConverter);
        }

        /// <summary>
        /// Has no exception handling and no per-position cancellation check: an evaluation failure
        /// or cancellation from the provider ends the whole run. The spectrum is aimed at the
        /// position's centre wavelength rather than the line wavelength, and the positions sequence
        /// is re-enumerated by Count() on every iteration.
        /// </summary>
        public static async Task<List<CalibrationSpectrumActon>> MoveCalibrationLinesToCenter(ISpectrographCalibration CalibrationProxy, GratingNr gratingNumber, IEnumerable<CenterWavelengthForEmissionLineAtPixel> spectrographPositions, SpectrumProviderWithIntegrationTimeOptimizer SpectrumProvider, double maximumAllowedPeakHeight, CancellationToken cancelToken, Action<CalibrationProgress> aProgressHandler)
        {
            var SpectraList = new List<CalibrationSpectrumActon>();
            foreach (var pos in spectrographPositions)
            {
                var currentPosition = await CalibrationProxy.MoveGratingToPosition(gratingNumber, pos.CenterWavelength);
                var wavelengthsAtCurrentPosition = await CalibrationProxy.GetPixelWavelengthsForPosition(currentPosition);
                var resultWithIntegrationTime = await SpectrumProvider.GetSpectrumAtOptimizedTime(pos.CenterWavelength, pos.PeakSearchRange_Pixels, cancelToken);
                var evaluationResult = resultWithIntegrationTime.EvaluateCalibrationSpectrumWithinRange(pos.PeakSearchRange_Pixels, maximumAllowedPeakHeight, SpectrumEvaluationFunctions.LocalNoiseCalculator_MedianNoiseOverCompleteSpectrum).ToDetectedPeakInfo_UsingLocalMaximum();
                var calibrationSpectrum = MakeActonCalibrationSpectrumWithEvaluation(resultWithIntegrationTime, wavelengthsAtCurrentPosition, currentPosition, pos, evaluationResult);
                SpectraList.Add(calibrationSpectrum);
                aProgressHandler(new CalibrationProgress(SpectraList.Count, spectrographPositions.Count(), calibrationSpectrum));
            }
            return SpectraList;
        }

        /// <summary>
        /// Returns the sub-pixel peak width per emission line. The UHTS spectrum built in each pass
        /// serves only the progress report and is not returned.
        /// </summary>
        public static async Task<IDictionary<EmissionLineInfoBase, double>> GetEmissionLineWidthsAtCenter(ISpectrographCalibration CalibrationProxy, GratingNr gratingNr, IEnumerable<CenterWavelengthForEmissionLineAtPixel> spectrographPositions, SpectrumProviderWithIntegrationTimeOptimizer SpectrumProvider, double maximumAllowedPeakHeight, CancellationToken cancelToken, Action<CalibrationProgress> aProgressHandler)
        {
            var PeakWidthsOfEmissionLine = new Dictionary<EmissionLineInfoBase, double>();
            foreach (var pos in spectrographPositions)
            {
                var currentPosition = await CalibrationProxy.MoveGratingToPosition(gratingNr, pos.CenterWavelength);
                var wavelengthsAtCurrentPosition = await CalibrationProxy.GetPixelWavelengthsForPosition(currentPosition);
                var resultWithIntegrationTime = await SpectrumProvider.GetSpectrumAtOptimizedTime(pos.CenterWavelength, pos.PeakSearchRange_Pixels, cancelToken);
                var evaluationResult = resultWithIntegrationTime.EvaluateCalibrationSpectrumWithinRange(pos.PeakSearchRange_Pixels, maximumAllowedPeakHeight, SpectrumEvaluationFunctions.LocalNoiseCalculator_MedianNoiseOverCompleteSpectrum);
                var detectedPeakInfo = evaluationResult.ToDetectedPeakInfo_UsingLocalMaximum();
                // Keyed by emission line, so a line that occurs twice keeps its last width, and
                // the progress count then grows by distinct lines only.
                PeakWidthsOfEmissionLine[pos.EmissionLine] = evaluationResult.SubPixelPeakWidth;
                var calibrationSpectrum = MakeUHTSCalibrationSpectrumWithEvaluation(resultWithIntegrationTime, wavelengthsAtCurrentPosition, currentPosition, pos, detectedPeakInfo);
                aProgressHandler(new CalibrationProgress(PeakWidthsOfEmissionLine.Count, spectrographPositions.Count(), calibrationSpectrum));
            }
            return PeakWidthsOfEmissionLine;
        }
    }
}
