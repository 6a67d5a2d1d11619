namespace ElvoTra.Base
{
    /// <summary>
    /// A stage position in microns, all stage parts combined.
    /// </summary>
    public record GlobalPosition(double X, double Y, double Z);
}
