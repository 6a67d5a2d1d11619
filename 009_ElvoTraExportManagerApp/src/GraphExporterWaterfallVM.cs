/*
 * Holds the bindable parameters of the waterfall export dialog. GraphExporterWaterfall sets their
 * ranges and values, subscribes to their changes and rebuilds the plot. DataRange and
 * SpectralRange are 1-based spectrum and pixel indices, and ExportVM is replaced by the exporter.
 */
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.ExportManagerApp
{
  internal class GraphExporterWaterfallVM : VMBase
  {
    public IntParameter TotalNumSpectra { get; } = new IntParameter("Num Spectra");
    public DoubleParameter XOffset { get; } = new DoubleParameter("X Offset", -10000.0, 10000.0, 1.0);
    public FloatParameter YOffset { get; } = new FloatParameter("Y Offset", -1e30f, 1E30f, 1.0f);
    public BoolParameter RemoveRayleighData { get; } = new BoolParameter("Remove Rayleigh Data", true);
    public IntRangeParameter DataRange { get; } = new IntRangeParameter("Data Range");
    public IntParameter DataStep { get; } = new IntParameter("Data Step");
    public IntRangeParameter SpectralRange { get; } = new IntRangeParameter("Spectral Range [px]");
    public ExportVM ExportVM { get; set; } = new ExportVM();
  }
}
