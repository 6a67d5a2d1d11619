/*
 * Drives a live CCD spectrum display by starting and stopping acquisition through the client and
 * turning each incoming single-row frame into Y values plus an X axis in pixels, nanometres or
 * wavenumbers. Each frame is published on the UI thread. The display unit in effect falls back to
 * Pixel whenever the calibration axis it needs is missing. Every change of that unit converts the
 * visible zoom and the mask ranges into the new unit. Changing the integration time while running
 * restarts acquisition with new settings, and GetNextSpectra collects a fixed number of frames by
 * letting onDataAvailable append to a shared list until enough have arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ElvoTra.CCDService.Contracts;
using ElvoTra.CCDService.Contracts.Configuration;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.SpectroscopyClient
{
    public class CCDSpectrum
    {
        public CCDSpectrumVM VM { get; } = new CCDSpectrumVM();

        public readonly CCDClient CCDClient;
        private readonly CCDTask ccdTask;
        /// <summary>
        /// When null, Wavenumbers is not offered as a unit and the wavenumber axis stays null.
        /// </summary>
        private readonly double? excitationWavelength;
        /// <summary>
        /// Non-null only while GetNextSpectra is waiting; onDataAvailable appends each new Y array
        /// to it on the UI thread.
        /// </summary>
        private List<float[]> measuredSpectra;
        /// <summary>
        /// Becomes true only after StartAcquisition completes and false only after StopAcquisition
        /// completes; it decides whether a changed integration time restarts acquisition and
        /// whether GetNextSpectra gives up.
        /// </summary>
        private bool isRunning = false;

        public CCDSpectrum(CCDClient aCCDClient, CCDTask aCCDTask, double? aExcitationWavelength)
        {
            ccdTask = aCCDTask;
            excitationWavelength = aExcitationWavelength;

            CCDClient = aCCDClient;

            // A restart is needed because the acquisition settings, including the integration
            // time, are built only once per start in StartMeasurementShowProgress.
            VM.IntegrationTimeSeconds.OnParameterChanged += () =>
            {
                if (isRunning)
                {
                    StartMeasurementShowProgress();
                }
            };

            var unitPossibleValues = new List<SpectrumDisplayXUnit>
                { SpectrumDisplayXUnit.Pixel, SpectrumDisplayXUnit.WavelengthNM };
            
            // Wavenumbers is offered only when an excitation wavelength is known, because every
            // wavenumber conversion here needs it.
            if(aExcitationWavelength.HasValue)
                unitPossibleValues.Add(SpectrumDisplayXUnit.Wavenumbers);

            VM.XUnit.SetPossibleValues(unitPossibleValues);
            // Wavenumbers is preferred when available, otherwise nanometres; the initial unit is
            // applied by the explicit HandleXUnitChanged call below rather than by the change
            // handler.
            if (VM.XUnit.PossibleValueObjects.Contains(SpectrumDisplayXUnit.Wavenumbers))
            {
                VM.XUnit.ValueSilent = SpectrumDisplayXUnit.Wavenumbers;
            }
            else
            {
                VM.XUnit.ValueSilent = SpectrumDisplayXUnit.WavelengthNM;
            }
            
            VM.XUnit.OnParameterChanged += () => HandleXUnitChanged();
            // No axis has been set yet, so SpectrographXWavelengths is null and this resolves
            // XUnit to Pixel until SetXAxis supplies wavelengths.
            HandleXUnitChanged();
        }

        /// <summary>
        /// Calibration axis with one wavelength per pixel; onDataAvailable uses it only when its
        /// length equals the frame width.
        /// </summary>
        public double[] SpectrographXWavelengths { get; private set; }
        /// <summary>
        /// Null without an excitation wavelength; otherwise it holds whatever the converter returns
        /// for the wavelength axis.
        /// </summary>
        public double[] SpectrographXWavenumbers { get; private set; }

        /// <summary>
        /// Unit actually in effect, which can differ from VM.XUnit.Value when the axis that unit
        /// needs is missing.
        /// </summary>
        public SpectrumDisplayXUnit XUnit { get; private set; }

        public void SetXAxis(double[] aXWavelengths)
        {
            var oldSpectrographXWavelengths = SpectrographXWavelengths;
            var oldSpectrographXWavenumbers = SpectrographXWavenumbers;

            SpectrographXWavelengths = aXWavelengths;
            if (excitationWavelength.HasValue)
            {
                SpectrographXWavenumbers = WavenumberConverter.NanometerToWavenumberIfAllPossible(aXWavelengths, excitationWavelength.Value);
            }
            else
            {
                SpectrographXWavenumbers = null;
            }

            // The effective unit depends only on whether each axis is null, so HandleXUnitChanged
            // runs again only when either axis switches between null and non-null. For example,
            // replacing one wavelength array with another leaves XUnit, zoom and mask untouched.
            if ((oldSpectrographXWavelengths == null) != (SpectrographXWavelengths == null)
                || (oldSpectrographXWavenumbers == null) != (SpectrographXWavenumbers == null))
            {
                HandleXUnitChanged();
            }
        }

        public void SetIntegrationTimeShowProgress(double aIntegrationTimeSeconds)
        {
            VM.IntegrationTimeSeconds.Value = aIntegrationTimeSeconds; // Property changed Handler restarts a running measurement
        }

        private void HandleXUnitChanged()
        {
            var oldXUnit = XUnit;
            var desiredXUnit = VM.XUnit.Value;

            // Example: the user picks Wavenumbers but the wavenumber axis is null, so the
            // effective unit drops to Pixel while VM.XUnit keeps the choice.
            if (SpectrographXWavelengths == null || (desiredXUnit == SpectrumDisplayXUnit.Wavenumbers && SpectrographXWavenumbers == null))
            {
                desiredXUnit = SpectrumDisplayXUnit.Pixel;
            }

            XUnit = desiredXUnit;

            // Zoom and mask are converted only when the effective unit really changed, so an
            // unchanged choice leaves them alone.
            bool autoZoom = (XUnit != oldXUnit);
            UpdateXAxisTitle();

            if (autoZoom)
            {
                // Both adjustments treat aOldXUnit as the source and XUnit as the target, so XUnit
                // must already hold the new unit at this point.
                AdjustXZoomOnPixelXUnitChanged(oldXUnit);
                AdjustGraphViewerMaskOnPixelXUnitChanged(oldXUnit);
            }
        }

        /// <summary>
        /// Converts the mask's default range and every mask range from the old unit to the current
        /// one; ranges that cannot be converted are dropped from the mask.
        /// </summary>
        private void AdjustGraphViewerMaskOnPixelXUnitChanged(SpectrumDisplayXUnit aOldXUnit)
        {
            var graphViewerMaskVM = VM.GraphViewerVM.MaskVM;

            if (graphViewerMaskVM == null)
            {
                return;
            }
            // The default range is converted only when the mask holds at least one range; if that
            // conversion fails, the default keeps its old-unit values.
            if (graphViewerMaskVM.Mask.Ranges.FirstOrNull() != null)
            {
                var oldDefaultMin = graphViewerMaskVM.DefaultRange.ValueMin.Value;
                var oldDefaultMax = graphViewerMaskVM.DefaultRange.ValueMax.Value;

                var oldDefaultRange = new DoubleRange(oldDefaultMin, oldDefaultMax);
                var newDefaultRange = convertXRange(aOldXUnit, XUnit, oldDefaultRange);
                if (newDefaultRange != null)
                {
                    graphViewerMaskVM.DefaultRange.SetRangeSilent(newDefaultRange.Min, newDefaultRange.Max);
                }
            }
            // ToList materializes the converted ranges before ClearMask empties the collection
            // they are read from.
            var filteredXRanges = graphViewerMaskVM.Mask.Ranges.Select(x =>
            {
                return convertXRange(aOldXUnit, XUnit, x);
            }).NotNull().ToList();

            graphViewerMaskVM.Mask.ClearMask();
            foreach (var range in filteredXRanges)
            {
                graphViewerMaskVM.Mask.SetMaskRange(range);
            }
        }

        /// <summary>
        /// The integration time is read from the VM at call time and merged into this task's
        /// settings from the client before the async work starts.
        /// </summary>
        public void StartMeasurementShowProgress()
        {
            var integrationTimeSeconds = VM.IntegrationTimeSeconds.Value;
            var ccdAcquisitionSettings = CCDClient.GetSettingsForTask(ccdTask)
                .WithIntegrationTime(TimeSpan.FromSeconds(integrationTimeSeconds));

            ProgressHelper.ShowCatchOCE("Starting CCD Acquisition", async (_) =>
            {
                if(isRunning)
                    await CCDClient.StopAcquisition(); // we need to restart with new acquisition settings
                
                await CCDClient.StartAcquisition(ccdAcquisitionSettings, onDataAvailable);
                // If StartAcquisition throws, this line is not reached and isRunning keeps its
                // previous value.
                isRunning = true;
            });
        }

        public delegate void OnNewSpectrumMethod(double[] aXDataWavelengths, float[] aYData);

        public event OnNewSpectrumMethod OnNewSpectrum;

        /// <summary>
        /// Runs for each acquired frame. Only single-row frames are accepted, and only the first
        /// data item is used.
        /// </summary>
        private void onDataAvailable(IEnumerable<SpectralCCDData<ushort>> aData, int aSizeX, int aSizeY)
        {
            if (aSizeY != 1)
            {
                throw new ArgumentException("Expecting spectrum, not an image");
            }
            var data = aData.First();

            // The unit and both axes are copied once, so every later check in this call sees the
            // same values.
            var desiredXUnit = XUnit;
            var aSpectrographXWavelengths = SpectrographXWavelengths;
            var aSpectrographXWavenumbers = SpectrographXWavenumbers;
            // Calibration is used only when it matches the frame width; for example, 1024
            // calibration points with a 2048-pixel frame fall back to pixel indices.
            var hasSpectrographXWavelength = aSpectrographXWavelengths != null && aSizeX == aSpectrographXWavelengths.Length;
    
            double[] aXData;

            if ((desiredXUnit == SpectrumDisplayXUnit.Pixel) 
                || !hasSpectrographXWavelength 
                || (XUnit == SpectrumDisplayXUnit.Wavenumbers && aSpectrographXWavenumbers == null))
            {
                 // Pixel X values run from 0 to aSizeX-1; a 4-pixel frame gives 0, 1, 2, 3.
                 aXData = Enumerable.Range(0, aSizeX).Select(x => (double)x).ToArray();
            }
            else if (desiredXUnit == SpectrumDisplayXUnit.WavelengthNM)
            {
                aXData = aSpectrographXWavelengths;
            }
            else if (desiredXUnit == SpectrumDisplayXUnit.Wavenumbers)
            {
                aXData = aSpectrographXWavenumbers;
            }
            else
            {
                throw new System.Exception("Not implemented");
            }

            // Counts are cast from ushort to float for display and collection.
            var aYData = data.SpectralDataPoints.Select(x => (float)x).ToArray();

            // The VM update, the list append and the event all run on the UI thread, and Invoke
            // waits for them before this method returns.
            Application.Current.Dispatcher.Invoke(() =>
            {
                VM.RamanData.Spectrum = new SpectrumWithCaption("Calibration Spectrum", aYData, aXData);
                measuredSpectra?.Add(aYData);
                // Subscribers always get the wavelength axis copy, which may be null or not match
                // the frame width, rather than the displayed X data.
                OnNewSpectrum?.Invoke(aSpectrographXWavelengths, aYData);
            });
        }

        public void StopMeasurementShowProgress()
        {
            ProgressHelper.ShowCatchOCE("Stopping CCD Acquisition", async (_) =>
            {
                await CCDClient.StopAcquisition();
                // isRunning is cleared only after StopAcquisition completes; if it throws, this
                // line is not reached.
                isRunning = false;
            });
        }

        /// <summary>
        /// Keeps the same visible region after a unit change by converting the current X range;
        /// nothing is done when the viewer already auto-zooms on data changes.
        /// </summary>
        private void AdjustXZoomOnPixelXUnitChanged(SpectrumDisplayXUnit aOldXUnit)
        {
            if (VM.GraphViewerVM.AutoZoomXAxisOnDataChange)
            {
                return;
            }

            // Without a wavelength axis no range can be converted, so the viewer is asked to
            // auto-zoom instead.
            if (SpectrographXWavelengths == null)
            {
                VM.GraphViewerVM.AutoZoomX?.Invoke();
                return;
            }

            var oldXRange = VM.GraphViewerVM.GetVisibleXRange?.Invoke();
            if (oldXRange == null)
            {
                return;
            }

            var newXRange = convertXRange(aOldXUnit, XUnit, oldXRange);
            if (newXRange == null)
            {
                return;
            }
            // A zero-width result, for example when both ends map to the same pixel, is not
            // applied as a zoom.
            if (Math.Abs(newXRange.Diff) > 1e-30)
            {
                VM.GraphViewerVM.ZoomX?.Invoke(newXRange);
            }
            
        }

        /// <summary>
        /// Returns null only when either unit is Wavenumbers and there is no wavenumber axis.
        /// Identical units, or unit pairs not handled below, return the input range unchanged.
        /// Pixel conversions go through the calibration arrays via ValueMapping, so a range of
        /// [500, 600] nm becomes the index positions ValueMapping finds for 500 and 600 in
        /// SpectrographXWavelengths.
        /// </summary>
        private DoubleRange convertXRange(SpectrumDisplayXUnit aOldXUnit, SpectrumDisplayXUnit aNewXUnit, DoubleRange aOldXRange)
        {
            if (aOldXUnit == SpectrumDisplayXUnit.Wavenumbers || aNewXUnit == SpectrumDisplayXUnit.Wavenumbers)
            {
                if (SpectrographXWavenumbers == null)
                {
                    return null;
                }
            }

            var newXRange = aOldXRange;

            // Conversion from or to Real WavelengthNM
            if (aOldXUnit == SpectrumDisplayXUnit.WavelengthNM &&
                     aNewXUnit == SpectrumDisplayXUnit.Pixel)
            {
                var x1 = ValueMapping.MapArrayIndexFromValue(SpectrographXWavelengths, aOldXRange.Min);
                var x2 = ValueMapping.MapArrayIndexFromValue(SpectrographXWavelengths, aOldXRange.Max);

                newXRange = new DoubleRange(x1, x2);
            }
            else if (aOldXUnit == SpectrumDisplayXUnit.Pixel &&
                     aNewXUnit == SpectrumDisplayXUnit.WavelengthNM)
            {
                var x1 = ValueMapping.MapArrayValueFromIndex(SpectrographXWavelengths, aOldXRange.Min);
                var x2 = ValueMapping.MapArrayValueFromIndex(SpectrographXWavelengths, aOldXRange.Max);

                newXRange = new DoubleRange(x1, x2);
            }
            // Conversion from or to WaveNumbers
            else if (aOldXUnit == SpectrumDisplayXUnit.Wavenumbers &&
                     aNewXUnit == SpectrumDisplayXUnit.Pixel)
            {
                var x1 = ValueMapping.MapArrayIndexFromValue(SpectrographXWavenumbers, aOldXRange.Min);
                var x2 = ValueMapping.MapArrayIndexFromValue(SpectrographXWavenumbers, aOldXRange.Max);

                newXRange = new DoubleRange(x1, x2);
            }
            else if (aOldXUnit == SpectrumDisplayXUnit.Pixel &&
                     aNewXUnit == SpectrumDisplayXUnit.Wavenumbers)
            {
                var x1 = ValueMapping.MapArrayValueFromIndex(SpectrographXWavenumbers, aOldXRange.Min);
                var x2 = ValueMapping.MapArrayValueFromIndex(SpectrographXWavenumbers, aOldXRange.Max);

                newXRange = new DoubleRange(x1, x2);
            }
            // Conversion directly between WaveNumbers and Wavelength
            else if (aOldXUnit == SpectrumDisplayXUnit.WavelengthNM && aNewXUnit == SpectrumDisplayXUnit.Wavenumbers)
            {
                // If either end has no wavenumber, newXRange keeps the input range in nanometres.
                var min = WavenumberConverter.NanometerToWavenumberOrNull(aOldXRange.Min, excitationWavelength.Value);
                var max = WavenumberConverter.NanometerToWavenumberOrNull(aOldXRange.Max, excitationWavelength.Value);
                if(min != null && max != null)
                    newXRange = new DoubleRange(min.Value, max.Value);
            }
            else if (aOldXUnit == SpectrumDisplayXUnit.Wavenumbers && aNewXUnit == SpectrumDisplayXUnit.WavelengthNM)
            {
                var min = WavenumberConverter.WavenumberToNanometer(aOldXRange.Min, excitationWavelength.Value);
                var max = WavenumberConverter.WavenumberToNanometer(aOldXRange.Max, excitationWavelength.Value);
                newXRange = new DoubleRange(min, max);
            }

            return newXRange;
        }

        private void UpdateXAxisTitle()
        {
            // Pixel is the fallback title for any unit not matched below.
            var xAxisTitle = "Pixel";
            if (XUnit == SpectrumDisplayXUnit.WavelengthNM)
            {
                xAxisTitle = $"nm";
            }
            else if(XUnit == SpectrumDisplayXUnit.Wavenumbers)
            {
                xAxisTitle = $"Raman Shift [1/cm]";
            }

            VM.GraphViewerVM.XAxisTitle = xAxisTitle;
        }

        /// <param name="aPixelRange">Must not be null</param>
        public void SetMaskPixelRange(PixelRange aPixelRange)
        {
            // The pixel range spans from the first index to the first index plus the count; first
            // 100 with 50 pixels gives [100, 150].
            var aminX = (double)aPixelRange.FirstPixelIndex;
            var amaxX = (double)aPixelRange.FirstPixelIndex + aPixelRange.NumPixels;

            var xRange = new DoubleRange(aminX, amaxX);
            var newXRange = convertXRange(SpectrumDisplayXUnit.Pixel, XUnit, xRange);

            // If conversion into the current unit fails, the pixel values are used as they are.
            if (newXRange != null)
            {
                xRange = newXRange;
            }

            var graphViewerMaskVM = VM.GraphViewerVM.MaskVM;

            // The first call creates a single-range mask and seeds its default range with the same
            // bounds; later calls pass the range to the existing mask.
            if (graphViewerMaskVM == null)
            {
                graphViewerMaskVM = new MaskAndDefaultVM(new RangeMask(xRange) { AllowOnlyOneRange = true }, "Mask");

                VM.GraphViewerVM.MaskVM = graphViewerMaskVM;

                graphViewerMaskVM.DefaultRange.ValueMin.Value = xRange.Min;
                graphViewerMaskVM.DefaultRange.ValueMax.Value = xRange.Max;
                // The subscription is made only in this creation branch, so repeated calls add no
                // duplicate handlers.
                graphViewerMaskVM.Mask.OnMaskChanged += () => VM.GraphViewerVM.UpdateMask();
            }
            else
            {
                graphViewerMaskVM.Mask.SetMaskRange(xRange);
            }
        }

        /// <summary>
        /// Works in the reverse direction to SetMaskPixelRange by converting the first mask range
        /// back to pixels. It returns null when there is no mask, no range, or no possible
        /// conversion.
        /// </summary>
        public PixelRange GetMaskPixelRange()
        {
            if (VM.GraphViewerVM.MaskVM == null)
            {
                return null;
            }

            var range = VM.GraphViewerVM.MaskVM.Mask.Ranges.FirstOrNull();
            if (range == null)
            {
                return null;
            }

            var newXRange = convertXRange(XUnit, SpectrumDisplayXUnit.Pixel, range);
            if (newXRange == null)
            {
                return null;
            }
            // Both values are truncated toward zero by the int casts, so 49.5 becomes 49.
            return new PixelRange((int)newXRange.Min, (int)(newXRange.Diff));
        }

        public async Task<List<float[]>> GetNextSpectra(int aNumSpectra, CancellationToken aCT)
        {
            // Only one collection may run at a time, and a non-null list marks one in progress.
            if (measuredSpectra != null)
            {
                throw new Exception("Already measuring spectra");
            }

            measuredSpectra = new List<float[]>();

            try
            {
                // Polls every 50 ms. Cancelling the token makes Task.Delay throw, and a stopped
                // acquisition ends the wait with OperationCanceledException.
                while (measuredSpectra.Count < aNumSpectra)
                {
                    if (!isRunning)
                    {
                        throw new OperationCanceledException();
                    }
                    
                    await Task.Delay(50, aCT);
                }

                // More frames than requested may arrive between polls, so only the first
                // aNumSpectra are kept.
                var aSpectra = measuredSpectra.Take(aNumSpectra).ToList();

                if (aSpectra.Count != aNumSpectra)
                {
                    throw new Exception("Accumulated Spectra wrong count");
                }

                // Every spectrum must have the same length as the first one.
                if (aSpectra.All(x => x.Length == aSpectra.First().Length) == false)
                {
                    throw new Exception("Accumulated Spectra have different sizes");
                }

                return aSpectra;
            }
            finally
            {
                // Clearing the list on success, error or cancellation lets the next call start and
                // stops onDataAvailable from collecting.
                measuredSpectra = null;
            }
        }
    }
}
