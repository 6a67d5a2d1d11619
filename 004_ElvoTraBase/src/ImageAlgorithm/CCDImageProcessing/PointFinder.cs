/*
 * Locates one brightest pixel per contour of a binary mask. Contours are taken from the mask, and
 * each contour's bounding rectangle is cut out of the float image as a region. That region is
 * scanned for its maximum, and the position found is shifted back into full-image coordinates.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;

namespace ElvoTra.Base.ImageAlgorithm.CCDImageProcessing
{
    public static class PointFinder
    {
        public static PointWithIntensity[] FindPointsInImage(MatFloat aImage, MatMask aMask)
        {
            var contours = getContoursFromMask(aMask);
            var points = getPointsWithIntensityForContours(aImage, contours);
            return points;
        }

        private static Point[][] getContoursFromMask(MatMask aMask)
        {
            // CComp returns both outer boundaries and hole boundaries, so every hole in the mask
            // also produces its own point.
            Cv2.FindContours(aMask.Mat, out var contours, out var _, RetrievalModes.CComp, ContourApproximationModes.ApproxNone);
            return contours;
        }

        /// <summary>
        /// Raises an exception if the type is not equal to the given type
        /// </summary>
        public static void ThrowIfFalseMatType(Mat aMask, MatType aDesiredMatType)
        {
            if (aMask.Type() != aDesiredMatType)
            {
                throw new ArgumentException(
                    $"Invalid image type of Mask: {aMask.Type()}, expected Type: {aDesiredMatType}");
            }
        }

        private static PointWithIntensity[] getPointsWithIntensityForContours(MatFloat aImage, Point[][] aContours)
        {
            var points = new List<PointWithIntensity>();
            foreach (var contour in aContours)
            {
                var rect = Cv2.BoundingRect(contour);
                // The maximum is searched over the whole bounding rectangle, not only the pixels
                // inside the contour, so overlapping rectangles can yield the same point twice.
                using (var roi = new Mat(aImage.Mat, rect))
                {
                    var point = findPointWithMaxIntensity(rect.X, rect.Y, roi);
                    points.Add(point);
                }

            }
            return points.ToArray();
        }

        private static PointWithIntensity findPointWithMaxIntensity(int aBaseX, int aBaseY, Mat aImageRoi)
        {
            var roiIndexer = new Mat<float>(aImageRoi).GetIndexer();

            // Strict > keeps the first maximum in row-major order on ties; if no value beats
            // float.MinValue, for instance when all are NaN, the point stays at (-1,-1).
            float intensity = float.MinValue;
            int x = -1;
            int y = -1;

            for (var i = 0; i < aImageRoi.Height; i++)
            {
                for (var j = 0; j < aImageRoi.Width; j++)
                {
                    if (roiIndexer[i, j] > intensity)
                    {
                        intensity = roiIndexer[i, j];
                        x = aBaseX + j;
                        y = aBaseY + i;
                    }
                }
            }
            return new PointWithIntensity(new Point(x, y), intensity);
        }
    }

    /// <summary>
    /// Immutable pair of a pixel position and its value.
    /// </summary>
    public class PointWithIntensity
    {
        public PointWithIntensity(Point aPoint, float aIntensity)
        {
            Point = aPoint;
            Intensity = aIntensity;
        }
        public Point Point { get; }
        public float Intensity { get;  }
    }
}
