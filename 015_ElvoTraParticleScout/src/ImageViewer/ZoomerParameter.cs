/*
 * Immutable pair of a relative zoom center and a zoom factor; the zoom code replaces the whole
 * object instead of changing it.
 */
namespace ElvoTra.ParticleScout.ImageViewer;

public class ZoomerParameter
{
    public ZoomerParameter(RelativePosition aZoomCenter, double aZoomFactor)
    {
        this.ZoomCenter = aZoomCenter;
        this.ZoomFactor = aZoomFactor;
    }

    public RelativePosition ZoomCenter { get; }
    public double ZoomFactor { get; }
}
