/*
 * Static helpers that map a particle contour between micron positions and an OpenCV pixel frame at
 * a chosen scale. MeasurementPointFinder uses CalculatePixelPerMicron for the scale, then
 * MirrorYAxis, CalculateOffset and ConvertToPixelPoints, in that order. ConvertToRealPositions
 * reverses the scaling, offset and mirroring for pixel points.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.Experimental
{
    public static class PixelToRealConverter
    {
        /// <summary>
        /// Example: a 50 x 20 µm rectangle at 2 pixels per micron gives 100 x 40 pixels. Size holds
        /// ints, so fractional results are truncated.
        /// </summary>
        public static Size CalculatePixelImageSize(Rect boundingRect, double pixelPerMicron)
        {
            var width  = (boundingRect.Width  * pixelPerMicron);
            var height = (boundingRect.Height * pixelPerMicron);
            var size   = new Size(width, height);

            return size;
        }

        /// <summary>
        /// Calculates how many pixel equals one micron.
        /// </summary>
        public static double CalculatePixelPerMicron(int aRadiusInPixel, double aAreaInReal, int aCircleRelativeToParticle)
        {
            // This is the radius of a circle whose area is the particle area divided by the ratio.
            // Example: area 7854 µm² with ratio 1 gives a 50 µm radius, so a 10-pixel radius means
            // 0.2 pixels per micron.
            var solidRadius     = Math.Sqrt(aAreaInReal / aCircleRelativeToParticle / Math.PI);
            var pixelPerMicrons = aRadiusInPixel / solidRadius;

            return pixelPerMicrons;
        }

        /// <summary>
        /// Negates all Y coordinates in the given list.
        /// </summary>
        public static List<RealPositionMicrons> MirrorYAxis(List<RealPositionMicrons> aPositions)
        {
            // Builds new positions and leaves the input list and its items untouched.
            var positionsMirrored  = new List<RealPositionMicrons>();

            foreach (var position in aPositions)
            {
                var mirroredY           = -position.Y;
                var positionYMirrored   = new RealPositionMicrons(position.X, mirroredY, position.Z);
                positionsMirrored.Add(positionYMirrored);
            }

            return positionsMirrored;
        }

        /// <summary>
        /// Calculates the offset value by determining the minimum coordinates for both X and Y positions.
        /// </summary>
        public static Point CalculateOffset(List<RealPositionMicrons> aPositions)
        {
            // The result is built as an integer Point, so the minima are truncated toward zero: a
            // minimum of 12.7 µm gives an offset of 12.
            double offsetX = double.MaxValue;
            double offsetY = double.MaxValue;

            foreach (var position in aPositions)
            {
                if (position.X < offsetX)
                {
                    offsetX = position.X;
                }

                if (position.Y < offsetY)
                {
                    offsetY = position.Y;
                }
            }

            return new Point(offsetX, offsetY);
        }


        public static List<Point> ConvertToPixelPoints(List<RealPositionMicrons> aRealPositionsInMicrons, double aPixelPerMicron, Point aOffset)
        {
            var pixelPoints = new List<Point>();

            foreach (var position in aRealPositionsInMicrons)
            {
                // Example: X 15.4 µm, offset 12, 2 pixels per micron gives 3.4*2 = 6.8, stored as
                // 6 because Point holds ints.
                var x = (position.X - aOffset.X) * aPixelPerMicron;
                var y = (position.Y - aOffset.Y) * aPixelPerMicron;

                var pixelPoint = new Point(x, y);
                pixelPoints.Add(pixelPoint);
            }

            return pixelPoints;
        }

        public static List<RealPositionMicrons> ConvertToRealPositions(List<Point> aPixelPoints, double aZ, double aPixelPerMicron, Point aOffset)
        {
            var realPositions = new List<RealPositionMicrons>();

            foreach (var pixelPoint in aPixelPoints)
            {
                // Undoes ConvertToPixelPoints and then MirrorYAxis: Y is unscaled and shifted back
                // in the mirrored frame, then negated. aZ is set on every position because pixel
                // points carry no depth.
                var x = ((pixelPoint.X / aPixelPerMicron) + aOffset.X);
                var y = -((pixelPoint.Y / aPixelPerMicron) + aOffset.Y);

                var contourPointRealMicrons = new RealPositionMicrons(x, y, aZ);
                realPositions.Add(contourPointRealMicrons);
            }

            return realPositions;
        }
    }
}
