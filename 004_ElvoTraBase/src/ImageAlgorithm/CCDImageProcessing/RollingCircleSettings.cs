/*
 * Holds the rolling-circle parameters: the half-width in pixels of the background window and the
 * factor that scales the circle's depth, with defaults 15 and 100.
 */
namespace ElvoTra.Base.ImageAlgorithm.CCDImageProcessing
{
    public class RollingCircleSettings
    {
        public RollingCircleSettings(int aRadius, int aRadiusStretchingFactor)
        {
            Radius = aRadius;
            RadiusStretchingFactor = aRadiusStretchingFactor;
        }

        public RollingCircleSettings()
        {
            Radius = 15;
            RadiusStretchingFactor = 100;
        }

        public int Radius { get; }
        public int RadiusStretchingFactor { get; }
    }
}
