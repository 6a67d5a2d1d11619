/*
 * Places non-overlapping circles of a given radius inside a filled contour, one at a time. It
 * builds a distance map of the contour, visits pixels from the largest distance down, and accepts
 * a pixel that is far enough from the edge and not yet blocked. Each accepted point blocks a disk
 * of twice the radius, so later circles cannot overlap it. The returned points are in the
 * coordinates of the padded distance map.
 */
using OpenCvSharp;
using System.Collections.Generic;

namespace ElvoTra.ParticleScout.Experimental
{
    public static class PointsInContourFinder
    {
        public static List<Point> FindPointsInContour(List<Point> aContour, int aRadius, double aBorderThickness)
        {
            using (var distanceMap = CalculateDistanceMapfromFromContour(aContour))
            using (var sortedDistanceMapIndices = getSortedDistanceMapIndices(distanceMap))
            using (var ignoreMap = new Mat(new Size(distanceMap.Width + 2, distanceMap.Height + 2), MatType.CV_8UC1, new Scalar(0)))
            {
                var distanceMapIndexer              = new Mat<float>(distanceMap).GetIndexer();
                var sortedDistanceMapIndicesIndexer = new Mat<int>(sortedDistanceMapIndices).GetIndexer();
                // The ignore map starts all zero, and accepted points mark it with 255. It is read
                // at the same x, y as the distance map.
                var ignoreMapIndexer                = new Mat<byte>(ignoreMap).GetIndexer();

                var resultPoints                    = new List<Point>();
                var border                          = getBorder(aRadius, aBorderThickness);

                // The loop visits every pixel of the map in sorted order, so it always runs for
                // the full pixel count.
                var lenght = distanceMap.Width * distanceMap.Height;
                for (int i = 0; i < lenght; i++)
                {
                    // The sorted values are indices into the row-major flattened map, and
                    // calculatePointFromIndex turns each one back into x, y.
                    var currentPoint            = calculatePointFromIndex(sortedDistanceMapIndicesIndexer[0, i], distanceMap.Width);
                    var distanceToBorder        = distanceMapIndexer[currentPoint.Y, currentPoint.X];
                    var ignoreMapValue          = ignoreMapIndexer[currentPoint.Y, currentPoint.X];

                    if (CanPointBeAdded(distanceToBorder, ignoreMapValue, border, aRadius))
                    {
                        resultPoints.Add(currentPoint);
                        // The blocked radius is twice the circle radius because two centers closer
                        // than 2r would give overlapping circles of radius r.
                        ignoreMap.Circle(currentPoint, aRadius * 2, new Scalar(255), thickness: -1);
                    }
                }

                return resultPoints;
            }
        }

        public static Mat CalculateDistanceMapfromFromContour(List<Point> aContour)
        {
            using (var inputDistance        = drawContourWithOnePixelBorder(aContour))
            {
                var outputDistance      = new Mat();
                // DistanceTypes.C is the chessboard distance, the larger of the x and y steps. A
                // value of r therefore means a square of half-side r, and so the circle of radius
                // r inside it, fits within the shape.
                Cv2.DistanceTransform(inputDistance, outputDistance, DistanceTypes.C, DistanceTransformMasks.Mask3);
                return outputDistance;
            }
        }

        private static Mat drawContourWithOnePixelBorder(List<Point> aContour)
        {
            // Create mat for region including contour
            var rectOfRegion    = Cv2.BoundingRect(aContour);
            // As in MeasurementPointsDrawer, the image spans from the origin to the far edge of
            // the contour, so the points keep their pixel positions.
            var width           = rectOfRegion.X + rectOfRegion.Width;
            var height          = rectOfRegion.Y + rectOfRegion.Height;
            var sizeOfRegion    = new Size(width, height);
            var result          = new Mat(sizeOfRegion, MatType.CV_8UC1, new Scalar(0));

            // Draw contour to mask
            Cv2.DrawContours(result, new List<List<Point>> { aContour }, 0, new Scalar(255), thickness: -1);

            // Add 1 pixel border around mask for calculating correct distance map
            Cv2.CopyMakeBorder(result, result, 1, 1, 1, 1, BorderTypes.Constant);

            // DistanceTransform measures distance to the nearest zero pixel, so the zero frame
            // keeps distances small where the contour touches the image edge.
            return result;
        }

        /// <summary>
        /// Flatten mat and get max distance indices ordered form highest to lowest
        /// </summary>
        private static Mat getSortedDistanceMapIndices(Mat aDistanceTransform)
        {
            // SortIdx sorts each row separately, so the map is reshaped into one row to rank every
            // pixel at once.
            using (var indexMat = aDistanceTransform.Reshape(0, 1))
            {
                return indexMat.SortIdx(SortFlags.Descending);
            }
        }

        /// <summary>
        /// When given borderThickness is bigger than 0 use given value, Else use radius.
        /// </summary>
        private static double getBorder(int aRadius, double aBorderThickness)
        {
            // Example with radius 10: border 0 gives 10 and border 25 gives 25. A border of 5 is
            // returned as 5, but CanPointBeAdded still requires a distance of 10.
            return aBorderThickness > 0 ? aBorderThickness : aRadius;
        }

        private static Point calculatePointFromIndex(int aIndex, int aLineWidth)
        {
            // Example: index 1234 in a map 100 wide gives x 34, y 12.
            var x = aIndex % aLineWidth;
            var y = aIndex / aLineWidth;

            return new Point(x, y);
        }

        public static bool CanPointBeAdded(float aDistanceToBorder, byte aIgnoreMapValue, double aBorder, int aRadius)
        {
            // Example with radius 10 and border 15: a distance of 12 fails, while 15 passes if the
            // pixel is not blocked.
            var distanceIsBigEnough = aDistanceToBorder >= aRadius;
            var isNotInIgnoreMap    = aIgnoreMapValue == 0;
            var isCloseToBorder     = aDistanceToBorder >= aBorder;

            return distanceIsBigEnough && isNotInIgnoreMap && isCloseToBorder;
        }
    }
}
