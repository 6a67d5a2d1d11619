/*
 * Lists the three ways a spectrum can be drawn: line, mountain line, points.
 */
namespace ElvoTra.Base.UI.GraphViewer
{
    public enum DisplaySpectrumKind
    {
        Line,
        MountainLine,
        Points
    }
}
