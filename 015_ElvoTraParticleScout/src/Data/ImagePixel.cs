/*
 * Immutable pixel position with fractional X and Y, so transforms keep sub-pixel precision.
 */
namespace ElvoTra.ParticleScout.Data
{
    public readonly struct ImagePixel
    {
        public double X { get; }
        public double Y { get; }

        public ImagePixel(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
