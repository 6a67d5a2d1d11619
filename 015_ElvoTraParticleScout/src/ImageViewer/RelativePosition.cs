namespace ElvoTra.ParticleScout.ImageViewer;

/// <summary>
/// A position relative to an image, 0..1 on each axis.
/// </summary>
public class RelativePosition
{
    public RelativePosition(double xRelative, double yRelative)
    {
        XRelative = xRelative;
        YRelative = yRelative;
    }

    public double XRelative { get; }
    public double YRelative { get; }
}
