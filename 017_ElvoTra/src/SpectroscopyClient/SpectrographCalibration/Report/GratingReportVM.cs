/*
 * Holds what the grating report view shows: captions, error text, the spectrum list, the
 * statistics tables and the commands, all filled in by GratingReport, plus a graph that plots the
 * selected spectrum. Both toggles raise OnPixelUnitOrShowBeforeChanged after their change
 * notification, and GratingReport uses that event to rebuild the tables. The plain auto-properties
 * raise no change notification, so they only take effect when the view first reads them.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    class GratingReportVM : VMBase
    {
        public GraphViewerVM GraphViewerVM { get; } = new GraphViewerVM()
        {

        };

        /// <summary>
        /// The graph's own data series, added in the constructor; a new selection replaces its
        /// spectrum instead of adding another series.
        /// </summary>
        readonly DisplaySpectrum ramanData = new DisplaySpectrum();

        public GratingReportVM()
        {
            GraphViewerVM.DataSeriesList.Add(ramanData);
            GraphViewerVM.XAxisTitle = "nm";
        }

        public string Caption { get; set; }
        public string SubCaption { get; set; }
        public string Error { get; set; }
        public IEnumerable<KeyAndValueVM> CalibrationParameters { get; set; }
        public IEnumerable<ReportSpectrumVM> Spectra { get; set; }
        
        public ActionCommand<ReportSpectrumVM> CopySpectrumToClipboardForWPCommand { get; set; }

        private ReportSpectrumVM selectedSpectrum;
        public ReportSpectrumVM SelectedSpectrum
        {
            get => selectedSpectrum;
            set
            {
                if (selectedSpectrum != value)
                {
                    selectedSpectrum = value;
                    PropChanged(nameof(SelectedSpectrum));
                    // A selection plots the spectrum, passing the caption, then the intensities,
                    // then the wavelengths, and moves the vertical highlight to the expected
                    // emission line. Clearing the selection removes the data but leaves the
                    // highlight where it was.
                    if (SelectedSpectrum != null)
                    {
                        ramanData.Spectrum = new SpectrumWithCaption(SelectedSpectrum.Caption,
                                                                     SelectedSpectrum.Config.Spectrum.YData.Data,
                                                                     SelectedSpectrum.Config.Spectrum.XData.Data);

                        GraphViewerVM.VerticalHighlightLineX1 = SelectedSpectrum.Config.EmissionLineNM;
                    }
                    else
                    {
                        ramanData.Spectrum = null;
                    }

                }
            }
        }

        private TableVM statisticsTable;
        public TableVM StatisticsTable
        {
            get => statisticsTable;
            set
            {
                if (statisticsTable != value)
                {
                    statisticsTable = value;
                    PropChanged(nameof(StatisticsTable));
                }
            }
        }

        private TableVM detailedStatisticsTable;
        public TableVM DetailedStatisticsTable
        {
            get => detailedStatisticsTable;
            set
            {
                if (detailedStatisticsTable != value)
                {
                    detailedStatisticsTable = value;
                    PropChanged(nameof(DetailedStatisticsTable));
                }
            }
        }

        public ActionCommand ExportCSVCommand { get; set; }

        private bool showPixelUnit;
        /// <summary>
        /// Raised by either toggle, only on a real change and only after PropChanged.
        /// </summary>
        public event Action OnPixelUnitOrShowBeforeChanged;
        public bool ShowPixelUnit
        {
            get => showPixelUnit;
            set
            {
                if (showPixelUnit != value)
                {
                    showPixelUnit = value;
                    PropChanged(nameof(ShowPixelUnit));
                    OnPixelUnitOrShowBeforeChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Set once by GratingReport, with a different text for calibrations and verifications.
        /// </summary>
        public string ShowBeforeOrAfterCaption { get; set; }

        private bool showBeforeOrAfter;
        public bool ShowBeforeOrAfter
        {
            get => showBeforeOrAfter;
            set
            {
                if (showBeforeOrAfter != value)
                {
                    showBeforeOrAfter = value;
                    PropChanged(nameof(ShowBeforeOrAfter));
                    OnPixelUnitOrShowBeforeChanged?.Invoke();
                }
            }
        }

        public GraphAnalysisVM GraphAnalysisVM { get; set; }
    }
}
