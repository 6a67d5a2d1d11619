/*
 * Starts PDF report creation for the current search results. Each ReportCreator builds
 * ReportSettings from the database manager's default options and keeps them for that one report.
 * ShowSettingsAndCreateReport first collects the metadata keys found on the visible results into a
 * sorted list for the settings dialog. It then shows the dialog and creates the report only if
 * "Create Report" is chosen. CreateReport skips the dialog and uses the default-derived settings.
 * The document itself is produced by PDFReportTrueMatch.CreateDatabaseReport.
 */
using ElvoTra.Base;
using System.Linq;
using ElvoTra.Base.UI;
using ElvoTra.TrueMatch.Contracts;
using System.Collections.Generic;

namespace ElvoTra.TrueMatch
{
    public class ReportCreator
    {
        private readonly DatabaseManager databaseManager;
        private readonly SearchSpectra searchSpectra;
        /// <summary>
        /// The same settings object is bound to the dialog and then passed to report creation, so
        /// choices made in the dialog reach the report.
        /// </summary>
        private readonly ReportSettings reportSettings;

        public ReportCreator(DatabaseManager aDatabaseManager, SearchSpectra aSearchSpectra)
        {
            databaseManager = aDatabaseManager;
            searchSpectra = aSearchSpectra;
            reportSettings = new ReportSettings(((IDefaultOptionsProvider)databaseManager).DefaultOptions.ReportSettings);
        }

        /// <summary>
        /// Fills the metadata key list before the dialog is bound so it can offer those keys.
        /// Returns true only when the user picks "Create Report"; any other dialog result gives
        /// false.
        /// </summary>
        private bool showSettingsAndConfirm()
        {
            Logger.LogWithCall();
            updatePDFExportSettingsMetaDataSelectionFromSearchResults();

            var settingsView = new ReportSettingsView() { DataContext = reportSettings.VM };
            var createReport = new ElvoTraDialogResult("Create Report");
            var dialogResultList = new ElvoTraDialogResults(createReport, ElvoTraDialogResult.Cancel);

            return DialogHelper.ShowDialog(settingsView, "Create PDF Report - Settings", dialogResultList) == createReport;
        }

        /// <summary>
        /// Runs under a progress task. Each visible result, mix parents included, counts as one
        /// step. Metadata is fetched once per distinct database identifier, and parents are skipped
        /// because their parts appear as separate results. Keys are compared case-sensitively, so
        /// keys that differ only in case are listed separately.
        /// </summary>
        private void updatePDFExportSettingsMetaDataSelectionFromSearchResults()
        {
            var aKeyNameList = new HashSet<string>();
            var aIdentifierListAlreadyAdded = new HashSet<DatabaseIdentifier>();

            ProgressHelper.ShowRunTask("Loading Metadata", p =>
            {
                var progress = new ProgressReportSteps(p.Percentage);
                // Counts every visible result, parents included, which matches the step added
                // before the parent check. Spectra with no result list count as zero.
                progress.MaxSteps = searchSpectra.SearchSpectrumList.Sum(x => x.SearchResultsFilteredVisible == null ? 0 : x.SearchResultsFilteredVisible.Count);

                foreach (var searchSpectrum in searchSpectra.SearchSpectrumList)
                {
                    if (searchSpectrum.SearchResultsFilteredVisible != null)
                    {
                        foreach (var searchResult in searchSpectrum.SearchResultsFilteredVisible)
                        {
                            progress.AddToCurrentStep(1);
                            if (!searchResult.IsParent)
                            {
                                if (!aIdentifierListAlreadyAdded.Contains(searchResult.DatabaseResultID))
                                {
                                    aIdentifierListAlreadyAdded.Add(searchResult.DatabaseResultID);

                                    var metaDataListOrNull = databaseManager.MetaDataProvider.GetMetaDataWithKeysAsStringsAndCategoriesByIdentifier(searchResult.DatabaseResultID);
                                    if (metaDataListOrNull != null)
                                    {
                                        foreach (var metaData in metaDataListOrNull)
                                        {
                                            if (!aKeyNameList.Contains(metaData.Key))
                                                aKeyNameList.Add(metaData.Key);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            });

            var possibleMetaDataList = aKeyNameList.ToList();
            // The default string comparer sorts the keys culture-sensitively.
            possibleMetaDataList.Sort();

            reportSettings.VM.PossibleMetaDataList = possibleMetaDataList;
        }

        private void createReport(string aFileNameOrNull)
        {
            PDFReportTrueMatch.CreateDatabaseReport(databaseManager, searchSpectra, reportSettings, aFileNameOrNull);
        }

        public static void ShowSettingsAndCreateReport(DatabaseManager aDatabaseManager, SearchSpectra aSearchSpectra, string aFileNameOrNull = null)
        {
            var reportCreator = new ReportCreator(aDatabaseManager, aSearchSpectra);
            if (!reportCreator.showSettingsAndConfirm())
                return;

            reportCreator.createReport(aFileNameOrNull);
        }

        /// <summary>
        /// Creates the report without a dialog. PossibleMetaDataList is therefore not filled, and
        /// the settings stay as derived from the defaults.
        /// </summary>
        public static void CreateReport(DatabaseManager aDatabaseManager, SearchSpectra aSearchSpectra, string aFileNameOrNull = null)
        {
            var reportCreator = new ReportCreator(aDatabaseManager, aSearchSpectra);
            reportCreator.createReport(aFileNameOrNull);
        }
    }
}
