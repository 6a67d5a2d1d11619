using System.Linq;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Builds the TrueMatch PDF reports: the search results, a single comparison, and a single
    /// database spectrum. Without a file name the user is asked for one; no file means no report.
    /// </summary>
    public static class PDFReportTrueMatch
    {
        private const string pdfFilter = "PDF Files|*.pdf";

        // Apart, so a report to a given file needs no WPF type (Mono has none).
        private static string askFileNameOrNull() => SaveFileDialog.ShowAndGetFileNameOrNull("Save PDF Report", pdfFilter);

        /// <summary>
        /// One block per marked result (or the selected one), each with its spectra, properties
        /// and, if configured, the hit list of its search spectrum.
        /// </summary>
        public static void CreateDatabaseReport(DatabaseManager aDatabaseManager, SearchSpectra aSearchSpectra, ReportSettings aReportSettings, string aFileNameOrNull)
        {
            var fileName = aFileNameOrNull ?? askFileNameOrNull();
            if (fileName == null)
                return;

            var report = new PDFReport();
            PDFReportTrueMatchHelper.CreateHeaderAndFooterFromSettings(aReportSettings, report);
            var searchInfo = aSearchSpectra.LastResult?.SearchInfo;
            PDFReportTrueMatchHelper.CreateInfoTextFromLastSearchInfo(aReportSettings, report, searchInfo);

            var results = aSearchSpectra.MarkedResultsHelper.MarkedOrSelectedResults;
            foreach (var result in results)
            {
                var comparison = searchInfo == null ? null : SearchAlgorithmStarter.GetComparisonSpectraOrNull(aDatabaseManager.DatabaseSpectraProvider, searchInfo, result);
                if (comparison == null)
                    continue;
                report.NewParagraph();
                PDFReportTrueMatchHelper.CreateDatabaseResultWithHitList(report, aDatabaseManager, comparison, aReportSettings, aSearchSpectra, result);
                if (result != results.Last())
                    report.mainSection.AddPageBreak();
            }

            report.Save(fileName);
            Logger.Log("PDF report written to \"" + fileName + "\"");
        }

        public static void ExportSingleComparison(DatabaseManager aDatabaseManager, EquidistantRamanSpectrum aSearchSpectrum, EquidistantRamanSpectrum aDatabaseSpectrum, SearchResultVM aResult, HQIKind aHQIKind, ReportSettings aReportSettings)
        {
            var fileName = askFileNameOrNull();
            if (fileName == null)
                return;

            var report = new PDFReport();
            PDFReportTrueMatchHelper.CreateHeaderAndFooterFromSettings(aReportSettings, report);
            report.CurrentParagraph.AddFormattedText("HQI Algorithm: " + ElvoTraDescriptionAttribute.GetDescriptionOrToString(aHQIKind) + "\n\n");
            PDFReportTrueMatchHelper.CreateDatabaseResult(report, aDatabaseManager, new ComparisonResult(aDatabaseSpectrum, aSearchSpectrum), aReportSettings, aResult);
            report.Save(fileName);
        }

        /// <summary>
        /// The database spectrum with its properties and the user's text below.
        /// </summary>
        public static void ExportSingleSpectrumWithText(DatabaseManager aDatabaseManager, EquidistantRamanSpectrum aDatabaseSpectrum, string aText)
        {
            if (aDatabaseSpectrum == null)
                return;
            var fileName = askFileNameOrNull();
            if (fileName == null)
                return;

            var report = new PDFReport();
            PDFReportTrueMatchHelper.CreateDatabaseSpectrumWithInfos(report, aDatabaseManager, aDatabaseSpectrum);
            report.NewParagraph();
            report.CurrentParagraph.AddText("\n" + (aText ?? ""));
            report.Save(fileName);
        }
    }
}
