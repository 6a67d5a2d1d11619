/*
 * Converts between pixel positions and micron positions for one image described by
 * ImageCoordinates. Pixel to real negates Y, scales each axis by microns per pixel, rotates around
 * the origin by RotationInRad, and then shifts by TopLeft. Real to pixel undoes these steps in
 * reverse order, so for a nonzero image size and micron extent the two directions invert each
 * other. Callers reach the math only through the interface members, which forward to the two
 * private helpers.
 */
using System;

namespace ElvoTra.ParticleScout.Data
{
    public class PixelRealTransformator : IPixelRealTransformator
    {
        private readonly int imageWidthPixels;
        private readonly int imageHeightPixels;
        private readonly ImageCoordinates coordinates;

        public PixelRealTransformator(int imageWithInPixel, int imageHeightInPixel, ImageCoordinates imageRealCoordinates)
        {
            imageWidthPixels = imageWithInPixel;
            imageHeightPixels = imageHeightInPixel;
            coordinates = imageRealCoordinates;
        }

        ImagePixel IPixelRealTransformator.ToPixel(RealPositionMicrons real)
        {
            return toPixel(real);
        }

        RealPositionMicrons IPixelRealTransformator.ToReal(ImagePixel pixel)
        {
            return toReal(pixel);
        }

        RealPositionMicrons IPixelRealTransformator.ToReal(double x, double y)
        {
            return toReal(new ImagePixel(x, y));
        }

        /// <summary>
        /// Example: a 1000 x 500 µm image of 2000 x 1000 pixels, no rotation, TopLeft (100, 200).
        /// Pixel (400, 100) scales to x 0.5*400 = 200 and y 0.5*-100 = -50, giving real (300, 150).
        /// Z is always TopLeft.Z.
        /// </summary>
        private RealPositionMicrons toReal(ImagePixel pixel)
        {
            double y = pixel.Y;
            double x = pixel.X;

            //flip y so that the unit vector of y points in the opposite direction --> attention there's a chance of confusion in the project, but we actually intended that
            y = -y;

            //scale coordinates in microns
            double xScaledMicron = coordinates.WidthInMicrons * x / imageWidthPixels;
            double yScaledMicron = coordinates.HeightInMicrons * y / imageHeightPixels;

            //rotate aroun (0,0)
            double sinTheta = Math.Sin(coordinates.RotationInRad);
            double cosTheta = Math.Cos(coordinates.RotationInRad);

            double xRotatedMicron = xScaledMicron * cosTheta - yScaledMicron * sinTheta;
            double yRotatedMicron = xScaledMicron * sinTheta + yScaledMicron * cosTheta;

            //specific translation applied after rotation
            double xRealMicron = xRotatedMicron + coordinates.TopLeft.X;
            double yRealMicron = yRotatedMicron + coordinates.TopLeft.Y;

            return new RealPositionMicrons(xRealMicron, yRealMicron, coordinates.TopLeft.Z);
        }

        /// <summary>
        /// Runs toReal backwards: subtract TopLeft, rotate by minus the angle, divide out the
        /// scale, then negate Y. Real (300, 150) from the example above returns pixel (400, 100).
        /// The input's Z is ignored.
        /// </summary>
        private ImagePixel toPixel(RealPositionMicrons real)
        {
            double xTranslation = real.X - coordinates.TopLeft.X;
            double yTranslation = real.Y - coordinates.TopLeft.Y;

            //inverse rotate
            double sinTheta = Math.Sin(-coordinates.RotationInRad);
            double cosTheta = Math.Cos(-coordinates.RotationInRad);

            double xScaledMicron = xTranslation * cosTheta - yTranslation * sinTheta;
            double yScaledMicron = xTranslation * sinTheta + yTranslation * cosTheta;


            //inverse scale coordinates in pixel
            double x = xScaledMicron / coordinates.WidthInMicrons * imageWidthPixels;
            double y = yScaledMicron / coordinates.HeightInMicrons * imageHeightPixels;

            //flip y back
            y = -y;

            return new ImagePixel(x, y);
        }
    }
}
