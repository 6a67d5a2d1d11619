/*
 * Groups an image's width, height, rotation and top-left position into one immutable
 * value-equality record.
 */
namespace ElvoTra.Base.ImageAlgorithm.ImageStitching
{
    public record LoadedImageCoordinates(double Width, double Height, double Rotation, RealPositionXYZ TopLeftPosition);
}
