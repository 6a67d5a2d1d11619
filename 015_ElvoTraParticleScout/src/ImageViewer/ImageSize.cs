namespace ElvoTra.ParticleScout.ImageViewer;

/// <summary>
/// Width and height in pixels of an image, of the display or of a cut region.
/// </summary>
public class ImageSize
{
    public ImageSize(double width, double height)
    {
        Width = width;
        Height = height;
    }

    public ImageSize(OpenCvSharp.Size size) : this(size.Width, size.Height)
    {
    }

    public double Width { get; }
    public double Height { get; }
}
