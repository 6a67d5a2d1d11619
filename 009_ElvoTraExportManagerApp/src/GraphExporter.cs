/*
 * Opens a graph export dialog for the selected graphs. For each graph, its data is paired with x
 * values built from its spectral polynomial and converted to wavenumbers, then added as a series
 * to a viewer model in export mode. Any graph without a spectral x-axis, or whose x values cannot
 * be converted, raises OperationCanceledException, which ShowDialog reports as a warning.
 */
using System;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.WipFileReader;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.ExportManagerApp
{
    internal static class GraphExporter
    {
        /// <summary>
        /// Returns true only if the array is non-empty and every item is a TDGraph whose
        /// ImageSize.IsSingle is true, so an empty selection returns false.
        /// </summary>
        public static bool CanExport(ObjectBase[] aObjs) =>
            aObjs.Any() && aObjs.All(x => x is TDGraph { ImageSize.IsSingle: true });

        public static void ShowDialog(TDGraph[] aGraphs)
        {
            try
            {
                showDialogInternal(aGraphs);
            }
            catch (OperationCanceledException e)
            {
                // The exception message, including any graph caption, is shown as the warning
                // text.
                DialogHelper.ShowWarning(e.Message, "ElvoTra Warning", null);
            }
        }

        private static void showDialogInternal(TDGraph[] aGraphs)
        {
            // Runs before any graph data is loaded, so a single graph missing either axis part
            // stops the whole export.
            ThrowIfNoSpectralXAxis(aGraphs);

            var spectra = aGraphs.Select(x =>
            {
                var xData = x.GetDataOrLoad();
                var wavenumbers = GetXData1CM(x);
                var sc = new SpectrumWithCaption(x.Caption, xData, wavenumbers);
                return sc;
            }).ToArray();

            var vm = new GraphViewerVM();
            vm.ExportGraphOptions = UserSettingsConfig.Instance.ExportGraphOptions;

            foreach (var sp in spectra)
            {
                var ds = new DisplaySpectrum();
                ds.Spectrum = sp;
                vm.DataSeriesList.Add(ds);
            }

            vm.IsExport = true;
            vm.SetIgnoreZoomRangeAndHideRayleigh();

            var export = new Export(vm);
            var view = new ExportView { DataContext = export.VM };
            DialogHelper.ShowDialog(view, "Graph Export", 1000, 800, new WindowOpenInfo(WindowOpenPosition.CenterOwner));
        }

        public static double[] GetXData1CM(TDGraph x)
        {
            var xData = Polynomial.CreateXData(x.SpectralXTrans.Polynom, x.SizeGraph);
            var excitationWavelength = x.SpectralXInt.ExcitationWavelength;
            var wavenumbers = xData.NanometerToWavenumberIfAllPossible(excitationWavelength);
            // A null result means the conversion was refused.
            if(wavenumbers == null)
            {
                throw new OperationCanceledException($"Could not convert wavenumbers for \"{x.Caption}\"");
            }
            return wavenumbers;
        }

        public static void ThrowIfNoSpectralXAxis(TDGraph[] aGraphs)
        {
            if (aGraphs.Any(x => x.SpectralXTrans == null || x.SpectralXInt == null))
            {
                throw new OperationCanceledException("All objects must have spectral X-Axis");
            }
        }
    }
}
