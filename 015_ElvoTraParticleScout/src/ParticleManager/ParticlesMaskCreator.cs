/*
 * Draws particle contours, given in micron coordinates, as filled shapes into a transparent
 * four-channel image paired with its micron-to-pixel coordinates. Particles are split into four
 * groups by flagged and selected state, and each group has its own fixed color. Groups are drawn
 * one after another, while contours within a group are drawn in parallel under the cancellation
 * token. The image bounds either come from the caller or are fitted to the bounding box of all
 * contour points, and a separate helper fills point contours into a mask in white.
 */
using System;
using OpenCvSharp;
using System.Linq;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Security;
using System.Threading.Tasks;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.ImageViewer.Helper;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public static class ParticlesMaskCreator
    {
        /// <summary>
        /// Returns null when no group has any contour, which also keeps
        /// CalcTransformationFromPoints from taking Min of an empty sequence. Otherwise the image
        /// spans the points' bounding box, and its micron width and height are scaled to a pixel
        /// size requested as 1,000,000 pixels.
        /// </summary>
        public static async Task<RgbaImageWithCoordinates> CreateParticleImageFromParticleListOrNull(List<Particle> particleList, CancellationToken ct)
        {
            var contourWithColorList = convertParticleListToContourWithColorList(particleList);
            if (!contourWithColorList.Any(x => x.Contours.Any()))
            {
                return null;
            };
            var transformation = CalcTransformationFromContourPoints(contourWithColorList.SelectMany(x => x.Contours).ToList());
            var previewSize = ImageResizer.ResizeToRequestedNumberOfPixel(new Size(transformation.WidthInMicrons, transformation.HeightInMicrons), 1000000);

            return await CreateParticleRgbaImage(contourWithColorList, transformation, previewSize, ct);
        }

        public static async Task<RgbaImageWithCoordinates> CreateParticleImageWithDefinedSize(List<Particle> particleList, ImageCoordinates imageRealCoordinates, Size imageSize, CancellationToken ct)
        {
            return await CreateParticleRgbaImage(convertParticleListToContourWithColorList(particleList), imageRealCoordinates, imageSize, ct);
        }

        /// <summary>
        /// Starts from an all-zero Mat, so undrawn pixels have alpha 0, and an empty group list
        /// returns that blank image. On cancellation the image is disposed before
        /// TaskCanceledException is thrown, so the caller never receives a partly drawn result.
        /// </summary>
        public static async Task<RgbaImageWithCoordinates> CreateParticleRgbaImage(List<ContoursWithColor> contourWithColorList, ImageCoordinates imageRealCoordinates, Size imageSize, CancellationToken ct)
        {
            var mat =  await Task.Run(() => new Mat(imageSize, MatType.CV_8UC4, new Scalar(0,0,0,0)));
            var rgbaWithTransformation = new RgbaImageWithCoordinates(mat, imageRealCoordinates);
            if (contourWithColorList.Any())
            {
                var isCanceled = await drawContourIntoRgba(contourWithColorList, rgbaWithTransformation, ct);
                if (isCanceled)
                {

                    rgbaWithTransformation.Dispose();
                    throw new TaskCanceledException();
                }
            }
            return rgbaWithTransformation;
        }

        private static async Task<bool> drawContourIntoRgba(List<ContoursWithColor> contourWithColorList, RgbaImageWithCoordinates aRgba, CancellationToken ct)
        {
            var isCanceled = false;
            await Task.Run(() =>
            {
                var aTransformation = aRgba.GetTransformation();
                try
                {
                    // Groups run in list order, so where contours overlap, the selected groups,
                    // which come last in the list, paint over the unselected ones.
                    contourWithColorList.ForEach(x => x.Contours.AsElvoTraParallel(ct).ForAll(aContour =>
                    {
                        var aContoursPointsInPixels = convertContourRealToPixel(aTransformation, aContour.ContourPoints);
                        drawContour(aRgba.RgbaMat, aContoursPointsInPixels, x.Color);
                    }));
                }
                catch (OperationCanceledException)
                {
                    isCanceled = true;
                }
            });
            return isCanceled;
        }

        [SuppressMessage("Warnings", "CS0618 Type or member is obsolete", Justification =
            "After migration to OpenCV-Sharp 4.3.0, this section must be rewritten. Currently, the \"Resharper Find Code Issues\" does not show the Warning.")]
        public static void DrawContourIntoMask(IEnumerable<Point[]> contourPoints, Mat mask, CancellationToken ct)
        {
            // Thickness -1 fills each contour instead of outlining it.
            contourPoints.AsElvoTraParallel(ct).ForAll(item =>
                Cv2.DrawContours(mask, new List<Point[]> { item }, 0, Scalar.White, -1, LineTypes.Link8,
                    null, int.MaxValue, null));
        }

        /// <summary>
        /// Maps each micron point to pixel space and rounds with Math.Round, whose default rounds
        /// midpoints to even: 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private static List<Point> convertContourRealToPixel(IPixelRealTransformator transformation, List<RealPositionMicrons> contour)
        {
            return contour.Select(contourReal => transformation.ToPixel(contourReal)).
                Select(contourPixel => new Point((int) Math.Round(contourPixel.X), (int) Math.Round(contourPixel.Y))).
                ToList();
        }

        public static ImageCoordinates CalcTransformationFromContourPoints(List<Contour> aContours)
        {
            return CalcTransformationFromPoints(aContours.SelectMany(x => x.ContourPoints));
        }

        /// <summary>
        /// The sequence is enumerated four times and must not be empty, because Min and Max over
        /// doubles throw on no elements. Points (10, 5) and (30, 25) give width 20, height 20 and
        /// an origin at (10, 25), which pairs the smallest X with the largest Y.
        /// </summary>
        public static ImageCoordinates CalcTransformationFromPoints(IEnumerable<RealPositionMicrons> positions)
        {
            double xmin = positions.Select(point => point.X).Min();
            double xmax = positions.Select(point => point.X).Max();
            double ymin = positions.Select(point => point.Y).Min();
            double ymax = positions.Select(point => point.Y).Max();

            return new ImageCoordinates(xmax - xmin, ymax - ymin, new RealPositionMicrons(xmin, ymax, 0), 0);
        }

        private static void drawContour(Mat aImage, List<Point> aContours, Scalar color)
        {
            Cv2.DrawContours(aImage, new List<IEnumerable<Point>> { aContours }, 0, color, -1, LineTypes.AntiAlias, null, int.MaxValue, null);
        }

        /// <summary>
        /// Each particle falls in exactly one group by its two flags, and particles with a null
        /// Contour are dropped.
        /// </summary>
        private static List<ContoursWithColor> convertParticleListToContourWithColorList(List<Particle> particleList)
        {
            var validParticles = particleList.Where(x => !x.IsFlagged && !x.IsSelected).Select(x => x.Contour).NotNull().ToList();
            var flaggedParticles = particleList.Where(x => x.IsFlagged && !x.IsSelected).Select(x => x.Contour).NotNull().ToList();
            var validSelectedParticles = particleList.Where(x => !x.IsFlagged && x.IsSelected).Select(x => x.Contour).NotNull().ToList();
            var flaggedSelectedParticles = particleList.Where(x => x.IsFlagged && x.IsSelected).Select(x => x.Contour).NotNull().ToList();
            return new List<ContoursWithColor>
            {
                new ContoursWithColor(new Scalar(0, 255, 0, 255), validParticles),
                new ContoursWithColor(new Scalar(0, 0, 255, 255), flaggedParticles),
                new ContoursWithColor(new Scalar(255, 0, 0, 255), validSelectedParticles),
                new ContoursWithColor(new Scalar(255, 0, 255, 255), flaggedSelectedParticles)
            };
        }
    }
}
