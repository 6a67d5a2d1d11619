namespace ElvoTra.ParticleScout.Data
{
    /// <summary>
    /// Transform pixel coordinates to real coordinates
    /// </summary>
    public interface IPixelRealTransformator
    {
        RealPositionMicrons ToReal(ImagePixel pixel);

        RealPositionMicrons ToReal(double x, double y);

        ImagePixel ToPixel(RealPositionMicrons real);
    }
}
