/*
 * Exposes focus check state to the UI: the result history, a graph of the most recently measured
 * spectrum, progress text, a running flag, the grating selection mode and the start and cancel
 * commands. Each property setter raises change notification only when the value actually differs.
 * A subclass fills the result list with fixed sample data.
 */
using System.Collections.ObjectModel;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    public class UHTSFocusCheckVM : VMBase
    {
        public ObservableCollection<UHTSFocusCheckResultVM> ResultList { get; } =
         new ObservableCollection<UHTSFocusCheckResultVM>();

        /// <summary>
        /// A single fixed instance that is registered in the graph once; assigning its Spectrum
        /// property replaces the plotted line without changing the series list.
        /// </summary>
        public readonly DisplaySpectrum LastSpectrum = new DisplaySpectrum();
        public GraphViewerVM LastSpectrumGraphViewerVM { get; } = new GraphViewerVM();

        public UHTSFocusCheckVM()
        {
            LastSpectrumGraphViewerVM.DataSeriesList.Add(LastSpectrum);
            LastSpectrumGraphViewerVM.XAxisTitle = "Wavelength [nm]";
            LastSpectrumGraphViewerVM.YAxisTitle = "CCD Counts";
        }

        private string progressString;
        /// <summary>
        /// Settable so the check controller can assign the commands after this object is
        /// constructed.
        /// </summary>
        public ActionCommand StartCheckMeasurementCommand { get; set; }

        public ActionCommand CancelCommand { get; set; }

        public string ProgressString { get { return progressString; } set { if (progressString != value) { progressString = value; PropChanged(); } } }

        private bool checkRunning;
        public bool CheckRunning { get { return checkRunning; } set { if (checkRunning != value) { checkRunning = value; PropChanged(); } } }

        private bool useAllGratings;
        /// <summary>
        /// When true, the check runs over every grating instead of only the selected one.
        /// </summary>
        public bool UseAllGratings { get { return useAllGratings; } set { if (useAllGratings != value) { useAllGratings = value; PropChanged(); } } }
    }

    /// <summary>
    /// Fills the result list with two sample series; the same result object is added twice, so both
    /// entries share one graph.
    /// </summary>
    class DummyUHTSFocusCheckVM : UHTSFocusCheckVM
    {
        public DummyUHTSFocusCheckVM()
        {
            UHTSFocusCheckResultVM aResult = new UHTSFocusCheckResultVM();

            var ds1 = new DisplaySpectrum()
            {
                Spectrum = new SpectrumWithCaption("Test Caption", new float[] { 5, 3, 4, 2, 3 }, new double[] { 1, 2, 3, 4, 5 })
            };
            var ds2 = new DisplaySpectrum()
            {
                Spectrum = new SpectrumWithCaption("Test Caption 2", new float[] { 2, 4, 3, 2, 5 }, new double[] { 1, 2, 3, 4, 5 })
            };
            aResult.GraphViewerVM.DataSeriesList.Add(ds1);
            aResult.GraphViewerVM.DataSeriesList.Add(ds2);

            ResultList.Add(aResult);
            ResultList.Add(aResult);
        }
    }
}
