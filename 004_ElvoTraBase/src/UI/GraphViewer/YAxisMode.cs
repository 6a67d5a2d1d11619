/*
 * Lists the three Y-axis layouts for graphs: Overlay, SameY and Stack.
 */
namespace ElvoTra.Base.UI.GraphViewer
{
    public enum YAxisMode
    {
        Overlay,
        SameY,
        Stack
    }
}
