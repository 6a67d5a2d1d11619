/*
 * Shows live CCD camera frames and, optionally, finds bright points in them, driven by a view
 * model (VM). StartMeasurementShowProgress starts acquisition with the VM's integration time and
 * binning mode. Each frame arrives on a callback thread and is stored in ccdData, and a trigger is
 * raised on the UI dispatcher. receiveImage then computes a column-sum spectrum and a float image,
 * which may be background-subtracted and analysed, and stores the image in imageBeforeScale. A
 * second trigger maps that image through a color table into a frozen bitmap, so scale changes can
 * recolor the last frame without waiting for a new one. Readers copy ccdData and imageBeforeScale
 * into locals first, so a frame replaced mid-run is not mixed with the previous one.
 */
using MathNet.Numerics;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ElvoTra.Base;
using ElvoTra.Base.ImageAlgorithm;
using ElvoTra.Base.ImageAlgorithm.CCDImageProcessing;
using ElvoTra.Base.UI.GraphViewer;
using ElvoTra.CCDService.Contracts;
using ElvoTra.CCDService.Contracts.Configuration;

namespace ElvoTra.SpectroscopyClient.CCDCameraImage
{
    public class CCDCameraImage
    {
        /// <summary>
        /// Connection used for settings, sensor size and starting and stopping acquisition.
        /// </summary>
        private readonly CCDClient ccdClient;
        private readonly MultipleTriggerExecuteLast imageReceivedTriggerHelper;
        private readonly MultipleTriggerExecuteLast colorScaleAndShowTriggerHelper;
        /// <summary>
        /// Latest raw frame, written by the acquisition callback thread and read by receiveImage
        /// and copyImageToClipboard.
        /// </summary>
        private SpectralDataAndSize ccdData = null;
        /// <summary>
        /// Float pixels after optional background subtraction but before color mapping; kept so a
        /// scale change can recolor without a new frame.
        /// </summary>
        private FloatArrayImage imageBeforeScale = null;
        /// <summary>
        /// Points in data-image coordinates, used for drawing circles; null whenever analysis is
        /// off.
        /// </summary>
        private PointWithIntensity[] pointsWithIntensity = null;
        /// <summary>
        /// Counts frames actually processed by receiveImage, not every callback.
        /// </summary>
        private long imageCount = 0;

        public CCDCameraImageVM VM { get; } = new CCDCameraImageVM();

        public CCDCameraImage(CCDClient aCCDClient)
        {
            this.ccdClient = aCCDClient;
            this.imageReceivedTriggerHelper = new MultipleTriggerExecuteLast(ct => this.receiveImage(ct), true);
            this.colorScaleAndShowTriggerHelper = new MultipleTriggerExecuteLast(_ => this.colorScaleAndShowImage(), true);

            VM.CopyImageToClipboardCommand = new ActionCommand(() => this.copyImageToClipboard());
            VM.SetXCursorCommand = new ActionCommand(() => this.setXCursor());
            VM.SetYCursorCommand = new ActionCommand(() => this.setYCursor());


            // Runs before the OnLiveImageParameterChanged handler is attached, so choosing the
            // default binning mode here is not handled by StartMeasurementShowProgress.
            this.setVMBinningModes();

            VM.OnLiveImageParameterChanged += () => this.StartMeasurementShowProgress();
            VM.SensorNumPixelsX = aCCDClient.SensorInfo.PixelsX;
            VM.SensorNumPixelsY = aCCDClient.SensorInfo.PixelsY;
            VM.TopScaleValue.OnParameterChanged += () => this.topOrBottomScaleChanged();
            VM.BottomScaleValue.OnParameterChanged += () => this.topOrBottomScaleChanged();
        }

        private void setVMBinningModes()
        {
            // With an empty mode list the camera image is marked unavailable and BinningMode is
            // left untouched.
            var ccdModes = this.ccdClient.GetSettingsForTask(CCDTask.Image).BinningModes.ToList();
            var binningModesAvailable = ccdModes.Any();
            VM.CCDCameraImageAvailable = binningModesAvailable;
            if (binningModesAvailable)
            {
                VM.BinningMode.SetPossibleValues(ccdModes, x => x.DisplayName);
                // A mode flagged IsDefault wins; otherwise the first listed mode is used.
                var ccdModeEntry = ccdModes.FirstOrNull(x => x.IsDefault) ?? ccdModes.First();
                VM.BinningMode.Value = ccdModeEntry;
            }
        }

        private void copyImageToClipboard()
        {
            var aCCDData = this.ccdData;
            if (aCCDData != null)
            {
                // Exports the raw frame, not the background-subtracted or color-scaled one;
                // min-max normalisation stretches it to 8 bits, e.g. raw 1000..3000 maps 1000 to 0
                // and 3000 to 255.
                using (var mat = ToMatConverter.ToMatFloat(aCCDData))
                using (var normalizeMat = mat.Mat.Normalize(0, 255, NormTypes.MinMax, (int)MatType.CV_8UC1))
                {
                    System.Windows.Clipboard.SetImage(normalizeMat.ToBitmapSource());
                }
            }
            else
            {
                DialogHelper.ShowInformation("No Image yet received");
            }
        }

        public void StartMeasurementShowProgress()
        {
            // The VM integration time is in seconds.
            var settings = this.ccdClient.GetSettingsForTask(CCDTask.Image).WithIntegrationTime(TimeSpan.FromSeconds(VM.IntegrationTime.Value));
            if (VM.BinningMode.Value != null)
            {
                settings = settings.WithBinningMode(VM.BinningMode.Value);
            }

            // Also wired to parameter changes, so a running acquisition is stopped first and
            // restarted with the new settings.
            ProgressHelper.ShowCatchOCE("Starting CCD Acquisition", async _ =>
            {
                if (VM.IsRunning)
                {
                    await this.stopMeasurement();
                }

                await this.ccdClient.StartAcquisition(settings, this.onNewCCDImageFromThread);
                // Set only after StartAcquisition returns, so a failed start leaves IsRunning
                // false.
                VM.IsRunning = true;
            });
        }

        public void StopMeasurementShowProgress()
        {
            if (!VM.IsRunning)
                return;

            ProgressHelper.ShowCatchOCE("Stopping CCD Acquisition", async _ =>
            {
                await this.stopMeasurement();
            });
        }

        /// <summary>
        /// The device is stopped first so no new frames trigger receiveImage, then the trigger
        /// helper, then the flag is cleared.
        /// </summary>
        private async Task stopMeasurement()
        {
            await this.ccdClient.StopAcquisition();
            await this.imageReceivedTriggerHelper.Stop();
            VM.IsRunning = false;
        }

        /// <summary>
        /// Runs on the acquisition thread; Invoke blocks this thread until Trigger has been raised
        /// on the UI dispatcher.
        /// </summary>
        private void onNewCCDImageFromThread(IEnumerable<SpectralCCDData<UInt16>> spectralData, int dataSizeX, int dataSizeY)
        {
            this.ccdData = new SpectralDataAndSize(spectralData, dataSizeX, dataSizeY);
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { this.imageReceivedTriggerHelper.Trigger(); }));
        }

        /// <summary>
        /// Spectrum and image are computed on the thread pool from the same snapshot, so both
        /// always describe one frame.
        /// </summary>
        private async Task receiveImage(CancellationToken ct)
        {
            var aCCDData = this.ccdData;
            if (aCCDData != null)
            {
                VM.ImageCountString = "Image Count: " + (++this.imageCount);

                var vs = VM.RamanData;
                var calculateSpectrum = await Task.Run(() => this.calculateFullVerticalBinningGraph(aCCDData));
                vs.Spectrum = calculateSpectrum;

                using (var mat = await Task.Run(() => this.calculateCCDImageAndAnalysis(aCCDData, ct)))
                {
                    this.imageBeforeScale = FloatArrayImage.FromFloatMat(mat);
                    this.updateAutoScaleTopBottom();
                    this.colorScaleAndShowTriggerHelper.Trigger();
                }
            }
        }

        /// <summary>
        /// Full vertical binning of the last data element: each column x sums indices y*SizeX + x
        /// over all rows. E.g. SizeX=3, SizeY=2: column 1 sums indices 1 and 4. X values are
        /// 0..SizeX-1.
        /// </summary>
        private SpectrumWithCaption calculateFullVerticalBinningGraph(SpectralDataAndSize aCCDData)
        {
            var numBinding = aCCDData.Data.Last().SpectralDataPoints;
            var xInts = Enumerable.Range(0, aCCDData.SizeX).ToArray();
            var yInts = Enumerable.Range(0, aCCDData.SizeY).ToArray();
            var ints = xInts.Select(x => (double)x).ToArray();

            return new SpectrumWithCaption(xInts.Select(aX => MathBasics.SafeDoubleToFloat(yInts.Select(y => y * aCCDData.SizeX + aX).ToArray().Sum(aIndex => (double)numBinding[aIndex]))).ToArray(), ints);
        }

        /// <summary>
        /// The bottom and top scale values are read when this runs, so the latest user or auto
        /// scale is applied.
        /// </summary>
        private async Task colorScaleAndShowImage()
        {
            var aImageBeforeScale = this.imageBeforeScale;
            if (aImageBeforeScale != null)
            {
                using (var aNewCCDCameraImage = await Task.Run(() => createWithColorTable(aImageBeforeScale, VM.BottomScaleValue.Value, VM.TopScaleValue.Value)))
                {
                    // now onNewCCDImageFromThread can already receive the next image
                    this.highlightAnalyzePoints(aNewCCDCameraImage);

                    var writeableBitmap = aNewCCDCameraImage.ToWriteableBitmap();
                    writeableBitmap.Freeze();
                    VM.CCDCameraImageBitmap = writeableBitmap;
                }
            }
        }

        /// <summary>
        /// Points are in the same coordinates as the image being drawn on; thickness -1 fills each
        /// circle of radius 2.
        /// </summary>
        private void highlightAnalyzePoints(Mat aColorTableImage)
        {
            if (VM.AnalyzeVM.AnalyzeImage && VM.AnalyzeVM.ShowPoints && this.pointsWithIntensity != null)
            {
                foreach (var point in this.pointsWithIntensity)
                {
                    aColorTableImage.Circle(point.Point.X, point.Point.Y, 2, Scalar.Lime, thickness: -1);
                }
            }
        }

        /// <summary>
        /// The converted mat is disposed here; the result is always a new MatFloat (subtracted or
        /// cloned), so it outlives this using block.
        /// </summary>
        private MatFloat calculateCCDImageAndAnalysis(SpectralDataAndSize aCCDData, CancellationToken ct)
        {
            using (var ccdFloatMat = ToMatConverter.ToMatFloat(aCCDData))
            {
                // Only the mat is overwritten, so the spectrum and clipboard still use the real
                // aCCDData.
                DummyImageGenerator.CreateTestImageWithPointsIfDevelopFlag(aCCDData, ccdFloatMat);

                this.checkOverSaturation(ccdFloatMat);

                return this.subtractBackgroundAndAnalyzeIfNecessary(ccdFloatMat, aCCDData.SizeX, aCCDData.SizeY, ct);
            }
        }

        /// <summary>
        /// Tests the maximum of the raw (or dummy) mat before any background subtraction; e.g. a
        /// peak of 35001 sets the warning, 35000 clears it.
        /// </summary>
        private void checkOverSaturation(MatFloat aCCDMat)
        {
            aCCDMat.Mat.MinMaxIdx(out var min, out var max);

            const int OverSaturationThreshold = 35000;

            if (max > OverSaturationThreshold)
            {
                VM.OverSaturatedText = $"Oversaturated (>{OverSaturationThreshold})";
            }
            else
            {
                VM.OverSaturatedText = null;
            }
        }

        /// <summary>
        /// The non-analysis path clones the input because the caller disposes aCCDMat when this
        /// returns.
        /// </summary>
        private MatFloat subtractBackgroundAndAnalyzeIfNecessary(MatFloat aCCDMat, int aDataSizeX, int aDataSizeY, CancellationToken ct)
        {
            if (VM.AnalyzeVM.AnalyzeImage)
            {
                var backgroundSubtracted = CCDImageRollingCircleSubtraction.SubtractBackgroundWithRollingCircle(aCCDMat, new RollingCircleSettings(), ct);

                // The field keeps image coordinates; only the copy passed to updateVMWithPointInfo
                // is rescaled.
                this.pointsWithIntensity = createMaskAndFindPoints(backgroundSubtracted);

                this.updateVMWithPointInfo(aDataSizeX, aDataSizeY, this.pointsWithIntensity);

                return backgroundSubtracted;
            }
            else
            {
                this.pointsWithIntensity = null;
                // Keeps the analysis texts from showing results of an earlier frame.
                VM.AnalyzeVM.ClearAllStrings();
            }

            return new MatFloat(aCCDMat.Mat.Clone());
        }

        private static PointWithIntensity[] createMaskAndFindPoints(MatFloat aCCDMatSubtracted)
        {
            using (var mask = CCDImageMaskCreator.CreateMask(aCCDMatSubtracted, 2))
            {
                return PointFinder.FindPointsInImage(aCCDMatSubtracted, mask);
            }
        }

        /// <summary>
        /// Rescaling rebinds the parameter only, so the field used for drawing stays in image
        /// coordinates.
        /// </summary>
        private void updateVMWithPointInfo(int aDataSizeX, int aDataSizeY, PointWithIntensity[] aPointsWithIntensity)
        {
            var aSensorInfo = this.ccdClient.SensorInfo;

            // the points are found on the size data image, scale it to sensor size
            aPointsWithIntensity = aPointsWithIntensity.Select(x =>
            {
                // E.g. a 2048-pixel-wide sensor read out 1024 wide gives xScale 2, so image X 300
                // is reported as 600.
                double xScale = aSensorInfo.PixelsX / aDataSizeX;
                double yScale = aSensorInfo.PixelsY / aDataSizeY;
                return new PointWithIntensity(new Point(x.Point.X * xScale, x.Point.Y * yScale), x.Intensity);
            }).ToArray();



            VM.AnalyzeVM.AnalyzeNumPointsString = aPointsWithIntensity.Length + " Points";

            if (aPointsWithIntensity.Any())
            {
                // E.g. PixelsX 2048 gives middle 1024; IndexOfNearest picks from the scaled X
                // list.
                var middle = aSensorInfo.PixelsX / 2;
                var xs = aPointsWithIntensity.Select(x => x.Point.X).ToList();
                var middlePointIndex = xs.IndexOfNearest(middle);
                var middlePoint = aPointsWithIntensity[middlePointIndex];
                VM.AnalyzeVM.AnalyzeMiddlePointString = $"Nearest to Middle ({middle}): {middlePoint.Point.X}/{middlePoint.Point.Y}";

                // Min and max Y over the scaled points.
                var yMinMax = MathStatistics.GetMinMax(aPointsWithIntensity.Select(x => x.Point.Y).ToArray());
                VM.AnalyzeVM.AnalyzeYMinMaxString = $"{"YMin"} = {yMinMax.Min}  {"YMax"} = {yMinMax.Max}";
            }
            else
            {
                VM.AnalyzeVM.AnalyzeMiddlePointString = "No Point";
                VM.AnalyzeVM.AnalyzeYMinMaxString = "";
            }
        }

        /// <summary>
        /// Only when AutoScale is on; the (int) casts truncate, e.g. 1234.7 becomes 1234.
        /// </summary>
        private void updateAutoScaleTopBottom()
        {
            if (this.imageBeforeScale != null && VM.AutoScale.Value)
            {
                var minMax = MathStatistics.GetMinMax(this.imageBeforeScale.Array);
                // ValueSilent is used rather than Value, whose change event the constructor wires
                // to topOrBottomScaleChanged, which clears AutoScale.
                VM.TopScaleValue.ValueSilent = (int)minMax.Max;
                VM.BottomScaleValue.ValueSilent = (int)minMax.Min;
            }
        }

        /// <summary>
        /// Row-major float copy of a mat: pixel (row, col) is at row*Width + col, so color mapping
        /// needs no live Mat.
        /// </summary>
        private class FloatArrayImage
        {
            public readonly float[] Array;
            public readonly int Width;
            public readonly int Height;

            public static FloatArrayImage FromFloatMat(MatFloat aMatFloat)
            {
                var aMatOfFloat = new Mat<float>(aMatFloat.Mat);
                var aNewArray = new float[aMatOfFloat.Width * aMatOfFloat.Height];
                aMatOfFloat.GetArray(out aNewArray);
                return new FloatArrayImage(aNewArray, aMatOfFloat.Width, aMatOfFloat.Height);
            }

            public FloatArrayImage(float[] array, int width, int height)
            {
                this.Array = array;
                this.Width = width;
                this.Height = height;
            }
        }

        /// <summary>
        /// Each pixel is mapped through the Scan table between bottom and top into an int color;
        /// its three low bytes are written into the three channels in reversed order.
        /// </summary>
        private static Mat createWithColorTable(FloatArrayImage aMat, double aBottomValue, double aTopValue)
        {
            ColorTable scanColorTable = ColorTables.Scan;
            Mat newMat = new Mat(new Size(aMat.Width, aMat.Height), MatType.CV_8UC3);
            var indexer = newMat.GetGenericIndexer<Vec3b>();
            for (int row = 0; row < aMat.Height; row++)
            {
                for (int col = 0; col < aMat.Width; col++)
                {
                    float d = aMat.Array[row * aMat.Width + col];
                    byte[] bytes = BitConverter.GetBytes(scanColorTable.GetIntColorForRatio(d, aBottomValue, aTopValue));
                    Vec3b v = new Vec3b(bytes[2], bytes[1], bytes[0]);
                    indexer[row, col] = v;
                }
            }
            return newMat;
        }

        /// <summary>
        /// A manual scale edit turns auto scale off and recolors the last image without waiting for
        /// a frame.
        /// </summary>
        private void topOrBottomScaleChanged()
        {
            VM.AutoScale.ValueSilent = false;
            this.colorScaleAndShowTriggerHelper.Trigger();
        }

        /// <summary>
        /// Y becomes 200 µm in pixels, e.g. 20 µm pixels give y = 10; X is kept from the current
        /// cursor or the middle.
        /// </summary>
        private void setYCursor()
        {
            var current = this.getCurrentCursorOrMiddle();
            var aPixelSizeY_um = this.ccdClient.SensorInfo.PixelSizeY_um;
            var y = (int)(200d / aPixelSizeY_um); // 200 micrometer
            var point = new System.Windows.Point(current.X, y);
            VM.MouseHighlightPosition = point;
        }

        /// <summary>
        /// X jumps to the sensor middle, e.g. 2048 pixels give 1024; Y is kept.
        /// </summary>
        private void setXCursor()
        {
            var current = this.getCurrentCursorOrMiddle();
            var middle = this.ccdClient.SensorInfo.PixelsX / 2;
            var point = new System.Windows.Point(middle, current.Y);
            VM.MouseHighlightPosition = point;
        }

        /// <summary>
        /// Without a cursor, the sensor center is used, e.g. 2048x512 gives (1024, 256).
        /// </summary>
        private System.Windows.Point getCurrentCursorOrMiddle()
        {
            var point = new System.Windows.Point(this.ccdClient.SensorInfo.PixelsX / 2, this.ccdClient.SensorInfo.PixelsY / 2);
            if (VM.MouseHighlightPosition.HasValue)
            {
                point = VM.MouseHighlightPosition.Value;
            }
            return point;
        }
    }

    /// <summary>
    /// Replaces the frame with synthetic data when a developer flag is set. The counters are
    /// static, so the offset sequence is shared across all instances.
    /// </summary>
    internal class DummyImageGenerator
    {
        private static int dummyCounter = 0;
        private static int dummyOffset = 0;

        public static void CreateTestImageWithPointsIfDevelopFlag(SpectralDataAndSize aCCDData, MatFloat aCCDMat)
        {
            if (!DeveloperFlags.ServiceMonitor.CCDCreateTestImage)
                return;

            // Offset alternates every two frames: frames 1-2 use 0, frames 3-4 use 100, frames 5-6
            // use 0 again.
            if (dummyCounter == 2)
            {
                dummyCounter = 0;
                if (dummyOffset == 0)
                    dummyOffset = 100;
                else
                    dummyOffset = 0;
            }
            dummyCounter++;

            var random = new Random();
            var aIndexer = aCCDMat.GetIndexer();
            for (int y = 0; y < aCCDData.SizeY; y++)
            {
                for (int x = 0; x < aCCDData.SizeX; x++)
                {
                    // Background rises with the row: y plus noise 0..49 (Next's upper bound is
                    // exclusive) plus the offset.
                    aIndexer[y, x] = (y + random.Next(0, 50)) + dummyOffset;
                }
            }
            // Eight-pixel cluster around (101, 101); indexing up to 102 needs a frame at least 103
            // pixels in each direction.
            var points = new List<Point>
            {
                new Point(100,100),
                new Point(101,100),
                new Point(102,100),
                new Point(100,101),
                new Point(101,101),
                new Point(102,101),
                new Point(100,102),
                new Point(101,102),
            };
            points.ForEach(aPoint =>
            {
                // Cluster pixels get 350..399 plus the offset, well above the background of nearby
                // rows.
                aIndexer[aPoint.Y, aPoint.X] = 350 + random.Next(0, 50) + dummyOffset;
            });
        }
    }
}
