namespace ElvoTra.Base
{
    /// <summary>
    /// A position in real (sample) coordinates, usually microns.
    /// </summary>
    public record RealPositionXY(double X, double Y);
}
