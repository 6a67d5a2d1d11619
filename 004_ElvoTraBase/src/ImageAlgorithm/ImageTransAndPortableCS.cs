/*
 * Bundles pixel size, rotation, center position and portable CS parameters into one record
 * compared by value.
 */
using ElvoTra.Base.Persistence.WipFileReader;

namespace ElvoTra.Base.ImageAlgorithm
{
    public record ImageTransAndPortableCS(PixelSizeMicrons PixelSize, RotationAngles Rotation, RealPositionXYZ Center, PortableCSParameters PortableCSParams);
}
