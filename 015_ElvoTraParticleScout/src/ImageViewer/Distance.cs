namespace ElvoTra.ParticleScout.ImageViewer;

/// <summary>
/// The step from one point to another: the delta is the second point less the first.
/// </summary>
public class Distance
{
    public Distance(ImagePoint from, ImagePoint to)
    {
        DeltaX = to.X - from.X;
        DeltaY = to.Y - from.Y;
    }

    public double DeltaX { get; }
    public double DeltaY { get; }
}
