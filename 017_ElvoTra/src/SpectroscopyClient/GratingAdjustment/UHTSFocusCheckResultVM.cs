/*
 * Holds one focus check result as a graph of peak width in pixels against wavelength, with all
 * series on the same Y axis so gratings compare directly.
 */
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    public class UHTSFocusCheckResultVM : VMBase
    {
        public GraphViewerVM GraphViewerVM { get; } = new GraphViewerVM();

        public UHTSFocusCheckResultVM()
        {
            GraphViewerVM.XAxisTitle = "Wavelength [nm]";
            GraphViewerVM.YAxisTitle = "Peak Width [Pixel]";
            GraphViewerVM.InitialYAxisMode = YAxisMode.SameY;
        }
    }
}
