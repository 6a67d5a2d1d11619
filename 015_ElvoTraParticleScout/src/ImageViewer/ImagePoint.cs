namespace ElvoTra.ParticleScout.ImageViewer;

/// <summary>
/// A point in pixels of an image or of the display; sub-pixel values are allowed.
/// </summary>
public class ImagePoint
{
    public ImagePoint(double x, double y)
    {
        X = x;
        Y = y;
    }

    public double X { get; }
    public double Y { get; }
}
