using System.Windows.Media;
using ElvoTra.Base.UI.GraphViewer;
using ElvoTra.TrueMatch.Contracts;
using ImageSource = MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Draws the search and the database spectrum of a report block as one graph image in the
    /// current paragraph.
    /// </summary>
    public static class PDFReportGraphViewerHelper
    {
        /// <summary>
        /// The colours the curves got, so the labels can take the same.
        /// </summary>
        public class Result
        {
            public Color? SearchSpectrumColor { get; set; }
            public Color? DatabaseSpectrumColor { get; set; }
        }

        /// <summary>
        /// Null, and no image, when the settings show neither spectrum; null settings show both.
        /// </summary>
        public static Result CreateGraphViewerOrNull(PDFReport aPDFReport, ExportGraphOptions aExportGraphOptions, EquidistantRamanSpectrum aDatabaseSpectrumOrNull, EquidistantRamanSpectrum aSearchSpectrumOrNull, ReportSettings aReportSettingsOrNull)
        {
            var showSearch = aSearchSpectrumOrNull != null && (aReportSettingsOrNull == null || aReportSettingsOrNull.VM.ShowUserSpectrum.Value);
            var showDatabase = aDatabaseSpectrumOrNull != null && (aReportSettingsOrNull == null || aReportSettingsOrNull.VM.ShowDatabaseSpectrum.Value);
            if (!showSearch && !showDatabase)
                return null;

            var graphViewerView = new GraphViewerView();
            // The view is never shown on screen; without this the PNG export would be empty.
            graphViewerView.EnableRenderingIfNeverShown();
            var graphViewerVM = new GraphViewerVM { ExportGraphOptions = aExportGraphOptions, ExportLicensed = false };
            graphViewerVM.SetIgnoreZoomRangeAndHideRayleigh();
            graphViewerView.DataContext = graphViewerVM;

            DisplaySpectrum search = null, database = null;
            if (showSearch)
            {
                search = new DisplaySpectrum { Spectrum = aSearchSpectrumOrNull.ToSpectrumWithCaption() };
                graphViewerVM.DataSeriesList.Add(search);
            }
            if (showDatabase)
            {
                database = new DisplaySpectrum { Spectrum = aDatabaseSpectrumOrNull.ToSpectrumWithCaption() };
                graphViewerVM.DataSeriesList.Add(database);
            }
            graphViewerVM.AutoZoomXY?.Invoke();

            var image = aPDFReport.CurrentParagraph.AddImage(ImageSource.FromFile(graphViewerVM.ExportToTemporaryPNGAndGetFileName()));
            image.Width = aPDFReport.PageSizeWithoutMargins;
            aPDFReport.CurrentParagraph.AddText("\n");

            return new Result { SearchSpectrumColor = search?.LineColor, DatabaseSpectrumColor = database?.LineColor };
        }
    }
}
