/*
 * Builds the analysis graphs of a spectrograph calibration report. The constructor works out which
 * analysis modes fit the current calibration and puts them on the view model. It then watches the
 * selected mode. Each change of mode clears the graph viewer and resets its lower Y limit, then
 * uses the mode string to pick one builder, which sets the axis titles and adds data series. All
 * builders but the two emission-line averages use only the current configuration; those two draw
 * one curve per configuration in the full set. Whether deviations are read from the before or
 * after values depends only on whether the current calibration is a verification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    internal class GraphAnalysis
    {
        public GraphAnalysisVM VM { get; } = new GraphAnalysisVM();

        /// <summary>
        /// Null when the current SpecialInfo is not the UHTS type; a null value removes the
        /// stepper-phase, step-position and LUT modes from the offered list.
        /// </summary>
        private readonly CalibrationDataSpecialInfoUHTSConfig uhtsConfig;
        private readonly CalibrationDataConfig currentConfig;
        /// <summary>
        /// Verification graphs read DeviationBefore; all other calibration types read
        /// DeviationAfter. The deviation builders for all configurations also use this flag.
        /// </summary>
        private readonly bool isVerification;
        /// <summary>
        /// Used only by the two emission-line average modes, and enumerated again on each redraw.
        /// </summary>
        private readonly IEnumerable<CalibrationDataConfig> allConfigs;

        /// <summary>
        /// These strings are both the names shown to the user and the switch labels. A new mode
        /// needs an entry in createAnalysismodes and a case in updateAnalysis, or the default case
        /// throws.
        /// </summary>
        private const string checkVignetting = "Check Vignetting";
        private const string deviationVSPeakPosition = "Deviation vs Peak Position";
        private const string deviationVSSteps = "Deviation vs Step Position";
        private const string widthVSPeakPosition = "Peakwidth vs Peak Position";
        private const string deviationVSPhase = "Deviation vs Stepper Phase";
        private const string focalLengthLUT = "Focal Length LUT";
        private const string pixelShiftLUT = "Pixel Shift LUT";
        private const string widthVSEmissionLinePosition = "Avg Peakwidth vs Emission Line Position";
        private const string deviationVSEmissionLinePosition = "Avg Deviation vs Emission Line Position";

        public GraphAnalysis(CalibrationDataConfig aCurrentConfig, IEnumerable<CalibrationDataConfig> aAllConfigs)
        {
            this.currentConfig = aCurrentConfig;

            this.isVerification = currentConfig.Type == CalibrationType.Verification;

            this.allConfigs = aAllConfigs;

            this.uhtsConfig = aCurrentConfig.SpecialInfo as CalibrationDataSpecialInfoUHTSConfig;

            this.VM.AnalysisModes = this.createAnalysismodes();
            this.VM.CallOnChanged(nameof(VM.SelectedAnalysisMode), () => { this.updateAnalysis(); });

            // The mode list always holds at least the average-peak-width mode, so a first mode
            // always exists here.
            this.VM.SelectedAnalysisMode = this.VM.AnalysisModes.FirstOrNull();
        }

        private IEnumerable<string> createAnalysismodes()
        {
            var analysisModes = new List<string>();

            // True only if every emission line has more than one spectrum. For example, three
            // spectra at 532 nm and one at 633 nm gives false. An empty spectrum list gives true,
            // because All over no groups succeeds.
            var isVignettingPossible = this.currentConfig.Spectra.GroupBy(x => x.EmissionLineNM).All(x => x.Count() > 1);
            if (isVignettingPossible)
            {
                analysisModes.Add(checkVignetting);
                analysisModes.Add(deviationVSPeakPosition);
                analysisModes.Add(widthVSPeakPosition);
            }

            if (this.uhtsConfig != null)
            {
                // The stepper-phase mode is offered only when no harmonic drive info is present.
                if (this.uhtsConfig.HarmonicDriveInfos == null)
                    analysisModes.Add(deviationVSPhase);

                analysisModes.Add(deviationVSSteps);

                // The LUT modes need the UHTS calibration result type, because createLUT reads its
                // lookup tables.
                if (this.currentConfig.CalibrationResult is UHTSSpectrographCalibrationResultConfig)
                {
                    analysisModes.Add(focalLengthLUT);
                    analysisModes.Add(pixelShiftLUT);
                }
            }

            analysisModes.Add(widthVSEmissionLinePosition);
            // The averaged deviation is offered only when the per-position deviation and width
            // modes are not.
            if (!isVignettingPossible)
                analysisModes.Add(deviationVSEmissionLinePosition);


            return analysisModes;
        }

        private void updateAnalysis()
        {
            var currentMode = this.VM.SelectedAnalysisMode;
            // Clearing first stops the previous mode's series from mixing with the new one. Only
            // the vignetting graph sets a lower Y limit again.
            this.VM.GraphViewerVM.DataSeriesList.Clear();
            this.VM.GraphViewerVM.VisibleYRangeMin = null;

            switch (currentMode)
            {
                case checkVignetting:
                    this.createCheckVignetting();
                    break;
                case deviationVSPhase:
                    this.createDeviationVsPhase();
                    break;
                case focalLengthLUT:
                    this.createLUT(false);
                    break;
                case pixelShiftLUT:
                    this.createLUT(true);
                    break;
                case deviationVSPeakPosition:
                    this.createVsPeakPosition(VersusPeakPositionKind.Deviation);
                    break;
                case widthVSPeakPosition:
                    this.createVsPeakPosition(VersusPeakPositionKind.Width);
                    break;
                case deviationVSSteps:
                    this.createVsPeakPosition(VersusPeakPositionKind.DeviationVsSteps);
                    break;
                case widthVSEmissionLinePosition:
                    this.createWidthVsEmissionLinePosition();
                    break;
                case deviationVSEmissionLinePosition:
                    this.createDeviationVsEmissionLinePosition();
                    break;
                default:
                    // Reached for any offered mode string that has no case below.
                    throw new Exception("Missing case");
            }
        }

        private void createWidthVsEmissionLinePosition()
        {
            this.VM.GraphViewerVM.XAxisTitle = "Emission Line [nm]";
            this.VM.GraphViewerVM.YAxisTitle = "Avg Width [px]";

            foreach (var config in allConfigs)
            {
                // Spectra with errors are dropped before grouping. Sorting by wavelength keeps the
                // X values ascending.
                var dataByEmissionLine = config.Spectra
                    .Where(x => x.Error == null)
                    .ToList()
                    .GroupBy(x => x.EmissionLineNM)
                    .OrderBy(x => x.Key)
                    .ToList();

                var emissionLine = dataByEmissionLine.Select(x => x.Key).ToArray();

                var width = dataByEmissionLine
                    .Select(x => (float)x.Select(y => y.PeakWidthPX).Average())
                    .ToArray();

                var ds = new DisplaySpectrum();
                // The timestamp tells apart several configurations that share a grating name.
                var gratingName = $"{config.GratingDisplayName} ({config.DateTimeConfig.DateTime.ToString()})";
                ds.Spectrum = new SpectrumWithCaption(gratingName, width, emissionLine);
                this.VM.GraphViewerVM.DataSeriesList.Add(ds);
            }
        }

        private void createDeviationVsEmissionLinePosition()
        {
            this.VM.GraphViewerVM.XAxisTitle = "Emission Line [nm]";
            this.VM.GraphViewerVM.YAxisTitle = "Deviation [px]";

            foreach (var config in allConfigs)
            {
                var spectra = config.Spectra.ToList();

                // Unlike the width graph, a configuration is skipped completely when any one
                // spectrum has an error or lacks the deviation needed. This is why the averaging
                // below can dereference deviations without null checks.
                if (spectra.Any(y => y.Error != null ||
                                    (isVerification && y.DeviationBefore == null) ||
                                    (!isVerification && y.DeviationAfter == null)))
                    continue;

                // No error filter is needed here, because the check above already excluded such
                // configurations.
                var dataByEmissionLine = spectra
                    .GroupBy(x => x.EmissionLineNM)
                    .OrderBy(x => x.Key)
                    .ToList();

                var emissionLine = dataByEmissionLine.Select(x => x.Key).ToArray();

                float[] groupedDeviation;

                if (isVerification)
                    groupedDeviation = dataByEmissionLine.Select(x => (float)x.Select(y => y.DeviationBefore.DeviationCCDPixels).Average()).ToArray();
                else
                    groupedDeviation = dataByEmissionLine.Select(x => (float)x.Select(y => y.DeviationAfter.DeviationCCDPixels).Average()).ToArray();

                var ds = new DisplaySpectrum();
                var gratingName = $"{config.GratingDisplayName} ({config.DateTimeConfig.DateTime.ToString()})";
                ds.Spectrum = new SpectrumWithCaption(gratingName, groupedDeviation, emissionLine);
                this.VM.GraphViewerVM.DataSeriesList.Add(ds);
            }
        }

        private void createCheckVignetting()
        {
            this.VM.GraphViewerVM.XAxisTitle = "Found CCD Position [px]";
            this.VM.GraphViewerVM.YAxisTitle = "Relative Transmission [%]";

            // One curve is drawn per emission line, using only spectra without errors.
            var groupedByLaserLine = this.currentConfig.Spectra.Where(x => x.Error == null).GroupBy(x => x.EmissionLineNM).OrderBy(x => x.Key).ToList();
            foreach (var laserLineGroup in groupedByLaserLine)
            {
                var sortedByPosition = laserLineGroup.OrderBy(x => x.PeakPixelPosition).ToList();
                // The group's mean peak area is the 100% reference. For example, areas 80, 100 and
                // 120 give a mean of 100 and transmissions of 80%, 100% and 120%.
                var avg = sortedByPosition.Select(x => x.PeakArea).Average();

                // Groups whose mean area is practically zero are skipped, which avoids dividing by
                // it.
                if (Math.Abs(avg) < 1e-30)
                    continue;

                var xSeriesPosition = sortedByPosition.Select(x => x.PeakPixelPosition).ToArray();
                var ySeriesTrans = sortedByPosition.Select(x => (float)(x.PeakArea / avg * 100)).ToArray();

                var ds = new DisplaySpectrum();
                var caption = $"Emission Line {laserLineGroup.Key.ToStringInvariant("F3")}";
                ds.Spectrum = new SpectrumWithCaption(caption, ySeriesTrans, xSeriesPosition);
                this.VM.GraphViewerVM.DataSeriesList.Add(ds);
            }

            // Transmission is plotted from zero upward.
            this.VM.GraphViewerVM.VisibleYRangeMin = 0;
        }

        /// <summary>
        /// The descriptions become the Y axis titles. A member without one makes
        /// createVsPeakPosition throw.
        /// </summary>
        private enum VersusPeakPositionKind
        {
            [ElvoTra.Base.ElvoTraDescription("Deviation [px]")]
            Deviation,
            [ElvoTra.Base.ElvoTraDescription("Peak Width [px]")]
            Width,
            [ElvoTra.Base.ElvoTraDescription("Deviation [px]")]
            DeviationVsSteps
        }

        private void createVsPeakPosition(VersusPeakPositionKind aKind)
        {
            var xTitle = "Found CCD Position [px]";
            if (aKind == VersusPeakPositionKind.DeviationVsSteps)
                xTitle = "Position [steps]";

            this.VM.GraphViewerVM.XAxisTitle = xTitle;
            this.VM.GraphViewerVM.YAxisTitle = ElvoTraDescriptionAttribute.GetDescriptionOrNull(aKind) ?? throw new Exception("Need description");

            var groupedByLaserLine = this.currentConfig.Spectra.GroupBy(x => x.EmissionLineNM).OrderBy(x => x.Key).ToList();

            foreach (var laserLineGroup in groupedByLaserLine)
            {
                // The whole emission line is skipped if any spectrum has an error or lacks the
                // required deviation. This also applies to the width kind, and it keeps
                // getValueByKind from dereferencing a null deviation.
                if (laserLineGroup.Any(y => y.Error != null ||
                                    (this.isVerification && y.DeviationBefore == null) ||
                                    (!this.isVerification && y.DeviationAfter == null)))
                    continue;

                var sortedByPosition = laserLineGroup.OrderBy(x => x.PeakPixelPosition).ToList();

                double[] xSeriesPosition;
                // Each spectrum's SpecialInfo is cast directly, so a non-UHTS entry would throw.
                // Points stay in order of pixel position even when the steps are plotted.
                if (aKind == VersusPeakPositionKind.DeviationVsSteps && this.uhtsConfig is CalibrationDataSpecialInfoUHTSConfig)
                    xSeriesPosition = sortedByPosition.Select(x => (double)((CalibrationSpectrumSpecialInfoUHTSConfig)x.SpecialInfo).StepperMotorPositionSteps).ToArray();
                else
                    xSeriesPosition = sortedByPosition.Select(x => x.PeakPixelPosition).ToArray();

                // Y values come from the same sorted list, so they line up index by index with the
                // X positions.
                var ySeriesXValue = sortedByPosition.Select(x => this.getValueByKind(x, aKind)).ToArray();

                var ds = new DisplaySpectrum();
                var caption = $"Emission Line {laserLineGroup.Key.ToStringInvariant("F3")}";
                ds.Spectrum = new SpectrumWithCaption(caption, ySeriesXValue, xSeriesPosition);
                this.VM.GraphViewerVM.DataSeriesList.Add(ds);
            }
        }

        /// <summary>
        /// Returns the deviation for both deviation kinds and the peak width for Width. Any other
        /// kind throws.
        /// </summary>
        private float getValueByKind(CalibrationSpectrumConfig x, VersusPeakPositionKind aKind)
        {
            if (aKind == VersusPeakPositionKind.Deviation || aKind == VersusPeakPositionKind.DeviationVsSteps)
            {
                if (this.isVerification)
                    return x.DeviationBefore.DeviationCCDPixels.SafeDoubleToFloat();
                else
                    return x.DeviationAfter.DeviationCCDPixels.SafeDoubleToFloat();
            }
            else if (aKind == VersusPeakPositionKind.Width)
                return x.PeakWidthPX.SafeDoubleToFloat();
            else
                throw new Exception("Not Implemented");
        }

        private void createDeviationVsPhase()
        {
            if (this.uhtsConfig == null)
                return;

            // Keeps only spectra that have the deviation for the chosen side; error spectra are
            // not excluded here. Sorting by step position lets the loop detect turn boundaries in
            // sequence.
            var spectraSortedBySteps = this.currentConfig.Spectra
                .Where(x => (this.isVerification && x.DeviationBefore != null) || (!this.isVerification && x.DeviationAfter != null))
                .Select(x => new { Spectrum = x, UHTSInfo = (CalibrationSpectrumSpecialInfoUHTSConfig)x.SpecialInfo })
                .OrderBy(x => x.UHTSInfo.StepperMotorPositionSteps)
                .ToList();

            this.VM.GraphViewerVM.XAxisTitle = "Stepper Phase [Steps]";
            this.VM.GraphViewerVM.YAxisTitle = "Deviation [px]";

            var stepCountPerTurn = this.uhtsConfig.StepsPerFullStepperMotorTurn;

            var phaseDataX = new List<double>();
            var phaseDataY = new List<float>();
            int? lastPhase = null;
            int? lastStepPosition = null;
            foreach (var item in spectraSortedBySteps)
            {
                var currentStepValue = item.UHTSInfo.StepperMotorPositionSteps;
                // Phase is the position within one motor turn. For example, with 200 steps per
                // turn, position 450 gives phase 50.
                var phase = currentStepValue % stepCountPerTurn;

                if (lastPhase.HasValue && lastStepPosition.HasValue)
                {
                    // A new series starts when the phase drops or the steps jumped by more than
                    // one turn. With 200 steps per turn, moving from 150 to 260 wraps from phase
                    // 150 to phase 60, and moving from 10 to 250 jumps 240 steps.
                    var phaseWrapped = phase < lastPhase.Value;
                    var jumpedMoreThanOneTurn = (currentStepValue - lastStepPosition.Value) > stepCountPerTurn;

                    if (phaseWrapped || jumpedMoreThanOneTurn)
                    {
                        if (phaseDataX.Count > 0)
                        {
                            var ds = new DisplaySpectrum();
                            // Each turn is drawn as a separate curve without a caption, so turns
                            // overlay on a single phase axis.
                            var caption = string.Empty;
                            ds.Spectrum = new SpectrumWithCaption(caption, phaseDataY.ToArray(), phaseDataX.ToArray());
                            this.VM.GraphViewerVM.DataSeriesList.Add(ds);

                            phaseDataX.Clear();
                            phaseDataY.Clear();
                        }
                    }
                }

                phaseDataX.Add(phase);

                float deviation;
                if (this.isVerification)
                    deviation = (float)item.Spectrum.DeviationBefore.DeviationCCDPixels;
                else
                    deviation = (float)item.Spectrum.DeviationAfter.DeviationCCDPixels;
                phaseDataY.Add(deviation);

                lastStepPosition = currentStepValue;
                lastPhase = phase;
            }

            // Adds the final segment, which no later wrap would close.
            if (phaseDataX.Count > 0)
            {
                var lastDs = new DisplaySpectrum();
                lastDs.Spectrum = new SpectrumWithCaption(string.Empty, phaseDataY.ToArray(), phaseDataX.ToArray());
                this.VM.GraphViewerVM.DataSeriesList.Add(lastDs);
            }
        }

        private void createLUT(bool aPixelShift)
        {
            if (this.uhtsConfig == null)
                return;

            var calRes = this.currentConfig.CalibrationResult as UHTSSpectrographCalibrationResultConfig;
            if (calRes == null)
                return;

            this.VM.GraphViewerVM.XAxisTitle = "Wavelength [nm]";

            // The focal length table is the default; the pixel-shift branch replaces the list, X
            // values and Y values together.
            var list = calRes.FocalLengthLUT;
            var yTitle = "Focal Length [mm]";

            var wls = list.Select(x => x.WavelengthNM).ToArray();

            var values = list.Select(x => (float)x.Value).ToArray();

            if (aPixelShift)
            {
                yTitle = "Pixel Shift [µm]";
                list = calRes.PixelShiftLUT;
                wls = list.Select(x => x.WavelengthNM).ToArray();
                // Values are scaled by 1000 to match the µm title, so a stored 0.0025 plots as
                // 2.5.
                values = list.Select(x => (float)x.Value * 1000f).ToArray();
            }

            this.VM.GraphViewerVM.YAxisTitle = yTitle;

            // With fewer than two entries the axis titles are still set, but no curve is added.
            if (list.Count < 2)
                return;

            var ds = new DisplaySpectrum();
            ds.Spectrum = new SpectrumWithCaption(values, wls);
            this.VM.GraphViewerVM.DataSeriesList.Add(ds);
        }
    }
}
