/*
 * Drives the graph viewer view and its view model together on an STA thread. Two spectra appear as
 * named series, the Y axis mode changes the number of axes, and a drag in mask mode becomes a mask
 * range and a chart series. An unlicensed export only shows a message about the licence.
 */
using System.Linq;
using ElvoTra.Base.UI.GraphViewer;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class GraphViewerTests
    {
        [WpfFact]
        public void GraphViewer_ShowsSpectraSwitchesYAxesAndEditsTheMask() => WpfFactAttribute.RunOnSta(() =>
        {
            var vm = new GraphViewerVM { ExportLicensed = false, MaskVM = new MaskAndDefaultVM(new RangeMask()) };
            vm.MaskVM.Mask.OnMaskChanged += () => vm.UpdateMask(); // as the mask editor joins them
            var view = new GraphViewerView { DataContext = vm };
            vm.DataSeriesList.Add(new DisplaySpectrum { Spectrum = new SpectrumWithCaption("A", new float[] { 1, 5, 2 }, new double[] { 100, 200, 300 }) });
            vm.DataSeriesList.Add(new DisplaySpectrum { Spectrum = new SpectrumWithCaption("B", new float[] { 3, 1, 4 }, new double[] { 100, 200, 300 }) });
            // There is one series per added spectrum, in the order added, named by the spectrum
            // caption.
            Assert.Equal(new[] { "A", "B" }, view.graphInfoList.Select(x => x.XYSeries.SeriesName));

            view.YAxes.CurrentYAxisMode = YAxisMode.Overlay;
            // Overlay gives each of the two spectra its own Y axis, and SameY makes them share
            // one.
            Assert.Equal(2, view.YAxes.YAxisList.Count);
            view.YAxes.CurrentYAxisMode = YAxisMode.SameY;
            Assert.Single(view.YAxes.YAxisList);

            // What MaskHandler hands on when the user drags over 150..250 in the Set Mask mode.
            vm.CurrentMouseMode = MouseMode.SetMask;
            // The second argument passes the range as a completed drag, which the view forwards to
            // the mask.
            view.MaskChanged(new DoubleRange(150, 250), true);
            Assert.Equal(new DoubleRange(150, 250), vm.MaskVM.Mask.Ranges.Single());
            // The mask chart series holds the two ends of the range as its X values.
            Assert.Equal(new[] { 150.0, 250.0 }, vm.MaskSciChart.XValues);

            // Unlicensed: the export only tells that a licence is needed.
            DialogUnitTester.Run(() => vm.ExportCommand.Execute("ExportToClipboard"),
                new ElvoTraDialogUnitTestSettings<string>(ElvoTraDialogResult.OK, message => Assert.Contains("License", message)));
        });
    }
}
