/*
 * Turns pixel measurements of one particle into a Particle whose lengths, areas and volume are in
 * microns. A single pixel size is derived from the transformation. Lengths scale by it, areas by
 * its square and volume by its cube, while ratios and the raw pixel count are copied unchanged.
 * Contour points and the visual centre are instead mapped one by one through the transformation,
 * so its offset and rotation apply to them. The bounding box is built from the mapped contour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.FindParticles.Algorithm
{
    internal static class ParticleToReal
    {
        public static Particle ConvertParticlePropertiesToParticleReal(ParticleProperties properties, IPixelRealTransformator transformation, RgbImageWithCoordinates? image = null)
        {
            var particle = new Particle("Unnamed");

            // The preview is built only when a source image is passed.
            if (image != null)
                particle.PreviewImage = ParticleHelper.CreatePreviewImageFromContourPoints(properties.ContourPoints, image);

            // Only the step from pixel (0,0) to (1,0) is measured; e.g. if it maps 0.6 µm in X and
            // 0.8 µm in Y, the pixel size is 1.0 µm, and that one value scales every length.
            var pixelSizeInMicrons = getPixelSizeInMicrons(transformation);

            particle.Properties.Add(DefinedPropertyDescriptions.Length, lengthToReal(properties.MinBoundingBox.Length, pixelSizeInMicrons));
            particle.Properties.Add(DefinedPropertyDescriptions.Width, lengthToReal(properties.MinBoundingBox.Width, pixelSizeInMicrons));
            particle.Properties.Add(DefinedPropertyDescriptions.AspectRatio, properties.MinBoundingBox.AspectRatio);

            // Kept in pixels; the next line stores the same area converted.
            particle.Properties.Add(DefinedPropertyDescriptions.NumberOfPixels, properties.ContourArea);
            particle.Properties.Add(DefinedPropertyDescriptions.Area, areaToReal(properties.ContourArea, pixelSizeInMicrons));
            particle.Properties.Add(DefinedPropertyDescriptions.ConvexArea, areaToReal(properties.ConvexHullArea, pixelSizeInMicrons));
            particle.Properties.Add(DefinedPropertyDescriptions.Perimeter, lengthToReal(properties.Perimeter, pixelSizeInMicrons));
            particle.Properties.Add(DefinedPropertyDescriptions.ConvexPerimeter, lengthToReal(properties.ConvexPerimeter, pixelSizeInMicrons));
            particle.Properties.Add(DefinedPropertyDescriptions.FeretMax, lengthToReal(properties.FeretDiameters.MaxFeret, pixelSizeInMicrons));
            particle.Properties.Add(DefinedPropertyDescriptions.FeretMin, lengthToReal(properties.FeretDiameters.MinFeret, pixelSizeInMicrons));
            particle.Properties.Add(DefinedPropertyDescriptions.CircularEquivalentDiameter, lengthToReal(properties.CircularEquivalentDiameter, pixelSizeInMicrons));
            particle.Properties.Add(DefinedPropertyDescriptions.Circularity, properties.Circularity);
            particle.Properties.Add(DefinedPropertyDescriptions.Convexity, properties.Convexity);
            particle.Properties.Add(DefinedPropertyDescriptions.Solidity, properties.Solidity);
            particle.Properties.Add(DefinedPropertyDescriptions.SphericalEquivalentVolume, volumeToReal(properties.SphericalEquivalentVolume, pixelSizeInMicrons));

            var contourPointsReal = pointArrayToReal(properties.ContourPoints, transformation).ToList();
            // An empty contour leaves Contour unset.
            if (contourPointsReal.Any())
                particle.Contour = new Contour(contourPointsReal);

            particle.BoundingBox = getBoundingBoxFromContourPoints(contourPointsReal);

            if (properties.VisualCenterPoint != null)
                particle.VisualCenterPoint = pointToReal(properties.VisualCenterPoint.Value, transformation);

            return particle;
        }

        /// <summary>
        /// Pairs min X with max Y for the first corner and max X with min Y for the second, so
        /// points (0,0) and (4,3) give corners (0,3) and (4,0), both at z 0.
        /// </summary>
        private static RealBoundingBox getBoundingBoxFromContourPoints(List<RealPositionMicrons> contourPoints)
        { // inverted y axis due to microscope coordinate system !
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;

            contourPoints.ForEach(point =>
            {
                // Non-strict comparisons; the first point sets every bound since each starts at
                // the opposite extreme.
                if (point.X <= minX) minX = point.X;
                if (point.X >= maxX) maxX = point.X;
                if (point.Y <= minY) minY = point.Y;
                if (point.Y >= maxY) maxY = point.Y;
            });

            return new RealBoundingBox(new RealPositionMicrons(minX, maxY, 0), new RealPositionMicrons(maxX, minY, 0));
        }

        internal static double lengthToReal(double length, double pixelSizeInMicron) => length * pixelSizeInMicron;
        /// <summary>
        /// Taking the root and squaring again equals area times pixel size squared; e.g. 100 px at
        /// 0.5 µm gives a 10 px side, 5 µm, 25 µm².
        /// </summary>
        internal static double areaToReal(double area, double pixelSizeInMicron)
        {
            var lengthInMicrons = lengthToReal(Math.Sqrt(area), pixelSizeInMicron);
            return lengthInMicrons * lengthInMicrons;
        }

        /// <summary>
        /// The same idea in three dimensions: 27 px³ at 2 µm gives a 3 px edge, 6 µm, 216 µm³.
        /// </summary>
        internal static double volumeToReal(double volume, double pixelSizeInMicron)
        {
            var lengthInMicrons = lengthToReal(Math.Pow(volume, 1.0/3.0), pixelSizeInMicron);
            return lengthInMicrons * lengthInMicrons * lengthInMicrons;
        }

        private static double getPixelSizeInMicrons(IPixelRealTransformator transformation)
        {
            var origin = transformation.ToReal(0, 0);
            var neighbor = transformation.ToReal(1, 0);
            var x = neighbor.X - origin.X;
            var y = neighbor.Y - origin.Y;
            return Math.Sqrt(x * x + y * y);
        }

        private static RealPositionMicrons pointToReal(Point point, IPixelRealTransformator transformation) => transformation.ToReal(point.X, point.Y);

        /// <summary>
        /// Keeps the input order, so the mapped contour traces the same path as the pixel contour.
        /// </summary>
        private static RealPositionMicrons[] pointArrayToReal(Point[] pointList, IPixelRealTransformator transformation) => pointList.Select(x => pointToReal(x, transformation)).ToArray();
    }
}
