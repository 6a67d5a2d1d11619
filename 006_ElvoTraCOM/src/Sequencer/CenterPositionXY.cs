/*
 * Immutable pair of double X and Y coordinates for a center position.
 */
namespace ElvoTra.COM.Sequencer
{
    /// <summary>
    /// As a record, equal X and Y values make two instances equal.
    /// </summary>
    public record CenterPositionXY(
        double X,
        double Y);
}
