/*
 * Lets the user pick stored calibration reports and opens them in the report displayer.
 * LoadEntriesAndShowList and ShowReports both read the entry index through
 * CalibrationDataLoaderSaver and narrow it by grating identifier. The first offers a newest-first
 * selection dialog through ShowList, while the second takes the newest entry for each grating
 * directly. Both paths end in loadAndShowReports, which warns about missing files, loads the rest
 * under a progress display and hands the loaded configs to ReportDisplayer.Show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration.Report
{
    internal class ReportSelector
    {
        #region ----- Public Methods ---------------------------------------------------------------

        public static void LoadEntriesAndShowList(CalibrationIdentifierConfig aIDConfig)
        {
            var allEntries   = CalibrationDataLoaderSaver.LoadAllEntries();
            // Entries are ordered newest first and those whose file is missing are dropped, so the
            // dialog offers only reports whose file exists and its first item is the latest one.
            var filteredList = CalibrationDataLoaderSaver.GetConfigsWithIdentifier(aIDConfig, allEntries.Entries).OrderByDescending(x => x.DateTimeConfig.DateTime).Where(x => CalibrationDataLoaderSaver.CalibrationFileExists(x.FileNameHash));
            // Each caption is the entry's date-time text, then a space, then its Type.
            var selectorEntries = filteredList.Select(x => new ReportSelectorEntryVM(x, x.DateTimeConfig.DateTime + " " + x.Type)).ToList();

            var noData = !selectorEntries.Any();
            if (noData)
            {
                DialogHelper.ShowInformation("No data found for this grating.", "ElvoTra Information");
                return;
            }
            // The newest entry starts out selected, so ShowSelectedCommand can run without further
            // input.
            selectorEntries.First().IsSelected = true;
            var gratingInfo                    = $"{aIDConfig.SpectrographIdentifier} - G{aIDConfig.GratingNumberBased1}: {aIDConfig.GratingGroovesPerMM} g/mm";
            ShowList(selectorEntries, gratingInfo);
        }

        // shows the entries in a selector; the selected ones are loaded and shown inside the report displayer
        public static void ShowList(IEnumerable<ReportSelectorEntryVM> aEntries, string aTitle, string aRootPath = null)
        {
            // create window open info. This allows to close this window when the selected reports are shown
            var openInfo = new WindowOpenInfo { ShowInTaskBar = true };

            // create vm
            var vm = new ReportSelectorVM();
            // The command closes the dialog through the shared openInfo before loading. It reads
            // vm.Entries when invoked, not when created, so assigning Entries afterwards works. It
            // can run only while at least one entry is selected.
            vm.ShowSelectedCommand = new ActionCommand(() =>
                {
                    openInfo.CloseWindow();
                    loadAndShowReports(vm.Entries.Where(x => x.IsSelected).Select(x => x.Config).ToList(), aRootPath);
                },
                                                        () => vm.Entries.Any(x => x.IsSelected));
            vm.Entries = aEntries;

            // create view
            var v = new ReportSelectorView
            {
                DataContext = vm
            };
            DialogHelper.ShowDialog(v, aTitle, null, 400, openInfo);
        }

        public static void ShowReports(IEnumerable<CalibrationIdentifierConfig> aIDConfigs)
        {
            List<CalibrationManagerEntryConfig> configs = new List<CalibrationManagerEntryConfig>();
            var allEntries = CalibrationDataLoaderSaver.LoadAllEntries();
            foreach (var id in aIDConfigs)
            {
                // Only the newest entry per identifier is taken and identifiers with no entries
                // are skipped; file existence is checked later, in loadAndShowReports.
                var lastConfigForGrating = CalibrationDataLoaderSaver.GetConfigsWithIdentifier(id, allEntries.Entries).OrderByDescending(x => x.DateTimeConfig.DateTime).FirstOrNull();
                if (lastConfigForGrating != null)
                {
                    configs.Add(lastConfigForGrating);
                }
            }

            var noData = !configs.Any();
            if (noData)
            {
                DialogHelper.ShowInformation("No data found for any of the gratings.", "ElvoTra Information");
                return;
            }

            loadAndShowReports(configs);
        }

        private static void loadAndShowReports(IEnumerable<CalibrationManagerEntryConfig> aConfigs, string aRootPath = null)
        {
            // aConfigs is enumerated several times here, and both callers pass a List.
            var missingFiles = aConfigs.Where(x => !CalibrationDataLoaderSaver.CalibrationFileExists(x.FileNameHash, aRootPath)).ToList();
            if (missingFiles.Any())
            {
                var names = missingFiles.Select(x => x.FileNameHash + " (" + x.ToDisplayString() + ")").ToList();
                var ss = string.Join("\n", names);
                DialogHelper.ShowWarning("Did not find the following report files:" + "\n\n" + ss, "ElvoTra Warning");
            }

            //load saved entries
            var configsFounds = aConfigs.Except(missingFiles).ToList();
            // If every file was missing, the warning above is the only feedback and nothing is
            // opened.
            if (!configsFounds.Any())
            {
                return;
            }

            try
            {
                // LoadCalibrationIfFileExists can yield null, which NotNull removes, so the
                // displayer may get fewer configs than configsFounds holds.
                var dataConfigs = ProgressHelper.ShowRunTask("Loading file(s)", () => configsFounds.Select(x => x.FileNameHash).Select(x => CalibrationDataLoaderSaver.LoadCalibrationIfFileExists(x, aRootPath)).NotNull().ToList());
                ReportDisplayer.Show(dataConfigs);
            }
            catch (Exception e)
            {
                // Any exception from loading or from opening the displayer goes to
                // FileExceptionHandler under a generic caption.
                FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(e, "Error accessing file");
            }
        }

        #endregion
    }
}
