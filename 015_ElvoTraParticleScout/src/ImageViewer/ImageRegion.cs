namespace ElvoTra.ParticleScout.ImageViewer;

/// <summary>
/// A region of an image given by its size and its center, both in image pixels.
/// </summary>
public class ImageRegion
{
    public ImageRegion(ImageSize roi, ImagePoint center)
    {
        Roi = roi;
        Center = center;
    }

    public ImageSize Roi { get; }
    public ImagePoint Center { get; }
}
