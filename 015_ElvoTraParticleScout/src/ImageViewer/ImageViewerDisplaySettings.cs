/*
 * Immutable snapshot of the display size together with the image-to-display transformation
 * computed for it.
 */
namespace ElvoTra.ParticleScout.ImageViewer;

public class ImageViewerDisplaySettings
{
    public ImageViewerDisplaySettings(ImageSize aImageSize, Transformation aTransformation)
    {
        this.ImageSize = aImageSize;
        this.Transformation = aTransformation;
    }

    public Transformation Transformation { get; }
    public ImageSize ImageSize { get; } 
}
