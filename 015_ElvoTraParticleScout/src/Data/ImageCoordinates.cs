/*
 * Immutable placement of an image in micron space: its width and height, a rotation in radians,
 * and the TopLeft point. PixelRealTransformator rotates around the origin and then shifts every
 * point by TopLeft.
 */
namespace ElvoTra.ParticleScout.Data
{
    public class ImageCoordinates
    {
        public ImageCoordinates(double widthInMicrons, double heightInMicrons, RealPositionMicrons topLeft, double rotationInRad)
        {
            WidthInMicrons = widthInMicrons;
            HeightInMicrons = heightInMicrons;
            TopLeft = topLeft;
            RotationInRad = rotationInRad;
        }

        public double WidthInMicrons { get; }

        public double HeightInMicrons { get; }

        public double RotationInRad { get; }

        /// <summary>
        /// Rotation center
        /// </summary>
        public RealPositionMicrons TopLeft { get; }
    }
}
