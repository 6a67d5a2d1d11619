/*
 * Places an image by the position of pixel (0,0), its width and height, and a rotation in radians.
 */
namespace ElvoTra.ParticleScout.ZeissImportExport
{
    public class Transformation
    {
        public Position PositionPixel00 { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double RotationInRad { get; set; }
    }
}
