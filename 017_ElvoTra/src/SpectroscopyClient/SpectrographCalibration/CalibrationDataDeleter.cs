/*
 * Removes stored calibration reports. Each public method loads the full index with
 * CalibrationDataLoaderSaver.LoadAllEntries, picks the entries to remove, and passes them with
 * that same index object to deleteEntriesWithFilesAndSave. That method deletes each entry's file,
 * drops the entry from the index and writes the index back. Two methods keep whatever
 * GetNewestEntriesForGrating returns for each identifier, and one of them also limits removal to
 * entries older than 90 days and asks the user first.
 */
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    public class CalibrationDataDeleter
    {
        #region static delete helper
        public static void DeleteReportsKeepOnlyNewest(IEnumerable<CalibrationIdentifierConfig> aGratingIDs)
        {
            CalibrationManagerConfig managerConfig = CalibrationDataLoaderSaver.LoadAllEntries();
            List<CalibrationManagerEntryConfig> toBeDeleted = new List<CalibrationManagerEntryConfig>();
            foreach (var gratingID in aGratingIDs)
            {
                CalibrationManagerEntryConfig[] allMatching = CalibrationDataLoaderSaver.GetConfigsWithIdentifier(gratingID, managerConfig.Entries);
                CalibrationManagerEntryConfig[] newestEntries = CalibrationDataExporter.GetNewestEntriesForGrating(allMatching);
                // Every matching entry that is not among the newest is removed. An identifier with
                // no matches adds nothing.
                List<CalibrationManagerEntryConfig> allMatchingExceptNewest = allMatching.Except(newestEntries).ToList();
                toBeDeleted.AddRange(allMatchingExceptNewest);
            }

            // With nothing to remove, the index file is not rewritten.
            if (toBeDeleted.Any())
                deleteEntriesWithFilesAndSave(managerConfig, toBeDeleted);
        }

        public static void DeleteReportsOlder90DaysKeepNewestAskUser(IEnumerable<CalibrationIdentifierConfig> aGratingIDs)
        {
            var timeSpanToKeep = System.TimeSpan.FromDays(90);

            CalibrationManagerConfig managerConfig = CalibrationDataLoaderSaver.LoadAllEntries();
            List<CalibrationManagerEntryConfig> toBeDeleted = new List<CalibrationManagerEntryConfig>();
            foreach (var gratingID in aGratingIDs)
            {
                CalibrationManagerEntryConfig[] allMatching = CalibrationDataLoaderSaver.GetConfigsWithIdentifier(gratingID, managerConfig.Entries);
                CalibrationManagerEntryConfig[] newestEntries = CalibrationDataExporter.GetNewestEntriesForGrating(allMatching);
                // Only entries dated more than 90 days before now qualify. With now at day 100, an
                // entry from day 5 is removed and one from day 20 is kept.
                var allMatchingExceptNewestAndWithinThreeMonths = allMatching.Except(newestEntries).Where(x => x.DateTimeConfig.DateTime < System.DateTime.Now - timeSpanToKeep).ToList();
                toBeDeleted.AddRange(allMatchingExceptNewestAndWithinThreeMonths);
            }

            if (!toBeDeleted.Any())
            {
                DialogHelper.ShowInformation("No reports older than " + timeSpanToKeep.Days + " days found to delete");
                return;
            }

            string displayEntries = string.Join("\n", toBeDeleted.Select(x => x.ToDisplayString()).ToList());
            // Cancelling the dialog returns before any file or index entry is touched.
            if (DialogHelper.ShowOKCancel("This will delete " + toBeDeleted.Count + " reports (older than " + timeSpanToKeep.Days + " days).\nContinue?", "ElvoTra Question", additionalInfo: displayEntries).IsNoOrCancel()) return;

            deleteEntriesWithFilesAndSave(managerConfig, toBeDeleted);
            DialogHelper.ShowInformation("Finished.");
        }

        private static void deleteEntriesWithFilesAndSave(CalibrationManagerConfig aManagerConfig, IEnumerable<CalibrationManagerEntryConfig> aToDeletes)
        {
            // This is set only once a file has actually been deleted. Entries whose file is
            // already missing stay in the index, and the index is not saved for them alone.
            bool saveIndex = false;
            // A file exception stops the loop and is swallowed. The finally block still saves the
            // index, so entries removed before the failure are persisted and the index matches the
            // files left on disk. Other exceptions propagate after that save.
            try
            {
                foreach (var toDelete in aToDeletes)
                {
                    // The path is ConfigPath concatenated directly with the entry's FileNameHash.
                    var fileName = CalibrationDataLoaderSaver.ConfigPath + toDelete.FileNameHash;

                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                        // The entry leaves the index only after its file delete has succeeded.
                        aManagerConfig.Entries.Remove(toDelete);
                        saveIndex = true;
                    }
                }
            }
            catch (System.Exception ex) when (FileExceptionHandler.IsFileException(ex))
            {}
            finally
            {
                if(saveIndex)
                    PersistenceXMLSaver.SaveConfigToXMLFile(CalibrationDataLoaderSaver.ConfigIndexFileName, aManagerConfig);
            }
        }
        #endregion


        public static void DeleteReportsWithMatchingIdentifier(IEnumerable<CalibrationIdentifierConfig> aIDsToDelete)
        {
            CalibrationManagerConfig managerConfig = CalibrationDataLoaderSaver.LoadAllEntries();
            // Unlike the methods above, every entry whose Identifier IsEqualTo any given ID is
            // removed, including the newest, and no confirmation is asked. An empty ID list
            // selects nothing.
            List<CalibrationManagerEntryConfig> toBeDeleted = managerConfig.Entries.Where(x => aIDsToDelete.Any(y => x.Identifier.IsEqualTo(y))).ToList();

            deleteEntriesWithFilesAndSave(managerConfig, toBeDeleted);
        }
    }
}
