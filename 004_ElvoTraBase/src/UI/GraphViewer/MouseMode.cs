/*
 * Lists the graph viewer's three mouse modes: zooming, setting or clearing masks.
 */
namespace ElvoTra.Base.UI.GraphViewer
{
    public enum MouseMode
    {
        Zoom,
        SetMask,
        ClearMask
    }
}
