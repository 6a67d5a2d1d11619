namespace ElvoTra.Base
{
    /// <summary>
    /// A position in real (sample) coordinates, usually microns.
    /// </summary>
    public record RealPositionXYZ(double X, double Y, double Z)
    {
        public double[] ToArray() => new[] { X, Y, Z };
    }
}
