/*
 * Connects the measurement point dialog to the current particle selection. Opening the dialog
 * subscribes to selection changes and runs a search at once, and settings changes also rerun it.
 * Each run takes the single selected particle's contour, mirrors its Y, shifts it toward zero and
 * scales it to pixels. It then finds circle centers with PointsInContourFinder and passes the
 * drawn image, the count and the diameter to the view model. The latest image is kept for the save
 * command and disposed when a new one replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ParticleManager;

namespace ElvoTra.ParticleScout.Experimental
{
    /// <summary>
    /// Finds measurement circles for a single selected particle and shows them in a dialog. The
    /// contour is scaled so every circle has a radius of radiusInPixel in the image, and the micron
    /// size is derived from that.
    /// </summary>
    public class MeasurementPointFinder : IDisposable
    {
        #region Private fields

        private readonly SelectionChanger selectionChanger;
        private readonly MeasurementPointFinderVM measurementPointFinderVM;
        private readonly MeasurementPointFinderView measurementPointFinderView;

        private System.Windows.Window dialog;
        /// <summary>
        /// Latest drawn result. It is null until a search has run, and the save command stays
        /// disabled while it is null.
        /// </summary>
        private Mat imageOrNull;

        private const int radiusInPixel = 10;

        #endregion

        public MeasurementPointFinder(SelectionChanger aSelectionChanger)
        {
            selectionChanger = aSelectionChanger;

            // CanExecute reads imageOrNull on every query, so saving becomes possible once the
            // first result exists.
            var saveCommand = new ActionCommand(() => saveImageCommandExecute(), () => imageOrNull != null);
            measurementPointFinderVM = new MeasurementPointFinderVM(saveCommand);
            measurementPointFinderView = new MeasurementPointFinderView();

            // Subscribed from construction on, so settings changes trigger a search even before
            // ShowDialog is called.
            measurementPointFinderVM.OnSettingsChanged += findPointsAndShowResults;

            measurementPointFinderView.DataContext = measurementPointFinderVM;
        }

        public void ShowDialog()
        {
            dialog = WindowCreator.ShowWindowInScreenCenter(measurementPointFinderView, "Find points", aWidth: 310, aHeight: 500);
            dialog.Closed += Dialog_Closed;

            selectionChanger.OnSelectionChanged += findPointsAndShowResults;
            findPointsAndShowResults();
        }

        private void Dialog_Closed(object sender, EventArgs e)
        {
            selectionChanger.OnSelectionChanged -= findPointsAndShowResults;
        }

        private void saveImageCommandExecute()
        {
            if (imageOrNull != null)
            {
                var fileName = SaveFileDialog.ShowAndGetFileNameOrNull("Save Image", "Image Files|*.png;*.bmp");
                if (fileName != null)
                {
                    imageOrNull.SaveImage(fileName);
                }
            }
        }

        private void findPointsAndShowResults()
        {
            var selectedParticles = selectionChanger.SelectedParticles;

            // Any selection other than exactly one particle leaves the previous result shown.
            if (selectedParticles.Count == 1)
            {
                var contour                 = selectedParticles[0].Contour ?? throw new Exception("Contour is null");
                var contourPointsInMicron   = contour.ContourPoints;

                var settings                = measurementPointFinderVM.GetSettings();

                var area                    = selectedParticles[0].Properties.GetPropertyOrNull("Area").Value;
                // Example: an area of 31416 µm² with CircleRelativeToParticle 100 gives a circle
                // radius of 10 µm, so a 10-pixel radius means 1 pixel per micron.
                var pixelPerMicron          = PixelToRealConverter.CalculatePixelPerMicron(radiusInPixel, area, settings.CircleRelativeToParticle);

                // Negating Y flips the micron contour into image row order. The offset is the
                // minimum X and Y of the mirrored points, so subtracting it moves the contour's
                // corner close to pixel (0, 0).
                var contoursYmirrored       = PixelToRealConverter.MirrorYAxis(contourPointsInMicron);
                var offset                  = PixelToRealConverter.CalculateOffset(contoursYmirrored);

                var pixelPoints             = PixelToRealConverter.ConvertToPixelPoints(contoursYmirrored, pixelPerMicron, offset);

                // Zero unless the custom border switch is on and its value is positive. In that
                // case PointsInContourFinder falls back to the radius as the border.
                var border                  = getBorderInPixel(settings, pixelPerMicron);
                var measurementPoints       = PointsInContourFinder.FindPointsInContour(pixelPoints, radiusInPixel, border);

                // The previous Mat is disposed before it is replaced, so only one result image is
                // held at a time.
                imageOrNull?.Dispose();
                imageOrNull                 = MeasurementPointsDrawer.CreateMaskWithMeasurementPoints(pixelPoints, measurementPoints, radiusInPixel);
                // Diameter in microns is 2 * radiusInPixel / pixelPerMicron, which equals 20 /
                // pixelPerMicron while the radius is 10.
                measurementPointFinderVM.SetResult(imageOrNull, measurementPoints.Count, 2.0 * radiusInPixel / pixelPerMicron);
            }
        }

        private double getBorderInPixel(MeasurementPointFinderSettings finderSettings, double pixelPerMicron)
        {
            return measurementPointFinderVM.SetCustomBorder && finderSettings.Border > 0 ? finderSettings.Border * pixelPerMicron : 0; 
        }

        /// <summary>
        /// Fits an integer OpenCV bounding rectangle around the X and Y of the positions, ignoring
        /// Z.
        /// </summary>
        public static Rect CalculateBoundingRect(List<RealPositionMicrons> realPositions)
        {
            var points = realPositions.Select(x => new Point(x.X, x.Y)).ToList();
            return Cv2.BoundingRect(points);
        }

        /// <summary>
        /// Unsubscribes from selection, settings and window-closed events, so this object stops
        /// reacting to them.
        /// </summary>
        public void Dispose()
        {
            selectionChanger.OnSelectionChanged -= findPointsAndShowResults;
            measurementPointFinderVM.OnSettingsChanged -= findPointsAndShowResults;

            if (dialog != null)
            {
                dialog.Closed -= Dialog_Closed;
            }
        }
    }
}
