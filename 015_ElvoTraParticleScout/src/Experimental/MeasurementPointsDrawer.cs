/*
 * Renders a point search result as a color image on black: the filled contour in white and each
 * measurement point as a filled red circle.
 */
using OpenCvSharp;
using System.Collections.Generic;

namespace ElvoTra.ParticleScout.Experimental { 
    public static class MeasurementPointsDrawer
    {
        public static Mat CreateMaskWithMeasurementPoints(List<Point> aContour, List<Point> aMeasurementPoints, int aRadiusInPixel)
        {
            // Create mat for region including contour and mearurement points
            var rectOfRegion = Cv2.BoundingRect(aContour);
            // Width and height run from the origin to the far edge of the bounding rectangle, so
            // the image keeps the contour's absolute pixel positions instead of cropping to it.
            var width        = rectOfRegion.X + rectOfRegion.Width;
            var height       = rectOfRegion.Y + rectOfRegion.Height;
            var sizeOfRegion = new Size(width, height);

            var result       = new Mat(sizeOfRegion, MatType.CV_8UC3, new Scalar(0));

            // Draw contour to mask
            Cv2.DrawContours(result, new List<List<Point>> { aContour }, 0, Scalar.White, thickness: -1);

            // Add 1 pixel border around mask for calculating correct distance map
            Cv2.CopyMakeBorder(result, result, 1, 1, 1, 1, BorderTypes.Constant);

            // Draw points on image
            DrawCircles(aMeasurementPoints, aRadiusInPixel, 1, 1, result);

            // The padding made the image 2 pixels larger in each dimension and moved the contour
            // by one pixel, which matches the 1, 1 offset passed to DrawCircles.
            return result;
        }

        /// <summary>
        /// Draws a filled red circle of the given radius at each point, with each center shifted by
        /// the horizontal and vertical border values.
        /// </summary>
        public static void DrawCircles(List<Point> aMeasurementPoints, int aRadiusInPixel, double aHorizontalBorder, double aVerticalBorder, Mat aResult)
        {
            foreach (var position in aMeasurementPoints)
            {
                aResult.Circle(new Point(position.X + aHorizontalBorder, position.Y + aVerticalBorder), aRadiusInPixel, Scalar.Red, thickness: -1);
            }
        }
    }
}
