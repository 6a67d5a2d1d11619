/*
 * Fills a graph viewer model with fixed sample content so the viewer can be shown without real
 * data: an X range of 0 to 10, placeholder axis titles and two five-point spectra sharing X values
 * 1 to 5.
 */
using SciChart.Data.Model;

namespace ElvoTra.Base.UI.GraphViewer
{
    public class DummyGraphViewerVM : GraphViewerVM
    {
        public DummyGraphViewerVM()
        {
            XAxisRange = new SciChart.Data.Model.DoubleRange(0, 10);
            XAxisTitle = "Dummy X-Axis";
            YAxisTitle = "Dummy Y-Axis";
            DataSeriesList.Add(new DisplaySpectrum()
            {
                Spectrum = new SpectrumWithCaption("Test Spectrum 1", new float[] { 2, 5, 1, 2.5f, 4 }, new double[] { 1, 2, 3, 4, 5 })
            });
            DataSeriesList.Add(new DisplaySpectrum()
            {
                Spectrum = new SpectrumWithCaption("Test Spectrum 2", new float[] { 4, 3.5f, 2, 5.5f, 3 }, new double[] { 1, 2, 3, 4, 5 })
            });
        }
    }
}
