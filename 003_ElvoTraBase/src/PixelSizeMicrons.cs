namespace ElvoTra.Base
{
    /// <summary>
    /// The size of one pixel in microns.
    /// </summary>
    public record PixelSizeMicrons(double SizeX, double SizeY);
}
