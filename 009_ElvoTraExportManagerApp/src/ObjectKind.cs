/*
 * Lists the kinds of exportable objects the export manager distinguishes.
 */
namespace ElvoTra.ExportManagerApp
{
    enum ObjectKind
    {
        Image,
        TopoImage,
        Bitmap,
        Graph,
        GraphSeries,
    }
}
