/*
 * Builds a support ZIP archive from configuration folders, log files and system information that
 * the user picks. CreateSupportZIPFile runs a fixed sequence: build the candidate source folders,
 * enumerate their files and sizes under a progress dialog, let the user select options while a
 * size estimate is shown, ask for a target path, then write the archive and report any collected
 * errors. The static option objects are shared state: the selection dialog works on them and the
 * add methods read their IsSelected flags later, so the dialog must run before createZIPFile.
 * Cancelling a dialog throws OperationCanceledException. Per-item failures go into a string list
 * instead of aborting the whole archive.
 */
using ElvoTra.Base;
using ElvoTra.Base.Licensing;
using ElvoTra.Base.Persistence;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.ExceptionServices;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;

namespace MiviDex
{
    public static class SupportZIPFile
    {
        /// <summary>
        /// These options are static instances, so any change to their IsSelected flag stays in
        /// effect for later calls in the same process. They carry no files; the add methods read
        /// them directly when the archive is written.
        /// </summary>
        private static readonly UserOptionBoolVM fileVersionsUserOption = new UserOptionBoolVM("File Versions", aIsSelected:true);
        private static readonly UserOptionBoolVM computerInformationUserOption = new UserOptionBoolVM("Computer Information", aIsSelected:true);
        private static readonly UserOptionBoolVM windowsEventLogUserOption = new UserOptionBoolVM("Windows Event Log (Last 90 Days)", aIsSelected: true);
        /// <summary>
        /// Unlike the three options above, this one starts unselected.
        /// </summary>
        private static readonly UserOptionBoolVM gratingReportsUserOption = new UserOptionBoolVM("Spectrograph Calibration Reports",false);

        /// <summary>
        /// The three arguments match DisplayName (dialog label), TargetRootFolder (top folder
        /// inside the ZIP) and SourceRootFolder (folder that is enumerated), as used further down.
        /// </summary>
        private static readonly CopyInfo configsCopyInfo = new CopyInfo("All Configurations", "Configs", ElvoTraDirectories.Instance.ElvoTraSuiteConfigPath);
        /// <summary>
        /// Both log entries read the same source root and write into the same "Log Files" target
        /// folder. The description callback clears the newest-logs option whenever this one is
        /// selected.
        /// </summary>
        private static readonly CopyInfo allLogFilesCopyInfo = new CopyInfo("All Log Files (Use only if Support Team Asks)", "Log Files", ElvoTraDirectories.Instance.ElvoTraSuiteLogFileRootPath) { IsSelectedByDefault = false };

        /// <summary>
        /// The same value is used for the label text and for MaximumFileAgeDays, so changing it
        /// here updates both.
        /// </summary>
        private static readonly int newestLogFilesNumDays=90;
        private static readonly CopyInfo newestLogFilesCopyInfo = new CopyInfo("Log Files of last " + newestLogFilesNumDays + " Days", "Log Files", ElvoTraDirectories.Instance.ElvoTraSuiteLogFileRootPath) { MaximumFileAgeDays = newestLogFilesNumDays };

        public static void CreateSupportZIPFile()
        {
            // Enumeration comes before the selection dialog because each option label shows that
            // entry's file count and total size.
            var configAndLogFileInfos = getSelectedCopyInfosFromUser(getFilesWithSizes(createCopyInfos()));

            string zipFileName = getFileNameFromUser();
            // The returned error list holds per-item failures. The extension method turns it into
            // either a warning or a success message.
            createZIPFile(configAndLogFileInfos, zipFileName).showSuccessfulOrError();
        }

        private static IEnumerable<CopyInfo> createCopyInfos()
        {
            // The three fixed entries always come first. The current user's folder is appended
            // only when the user is not a service account.
            var result = new List<CopyInfo> { configsCopyInfo, allLogFilesCopyInfo, newestLogFilesCopyInfo};
            // Besides returning the check result, the helper shows a warning dialog when the user
            // is a service account.
            if (!getUserIsServiceAndShowWarningIfService())
            {
                var currentUserCopyInfo = new CopyInfo("Current User Configurations (" + WindowsUserHelper.CurrentUserName + ")", "User Configs (" + WindowsUserHelper.CurrentUserName + ")", ElvoTraDirectories.Instance.ElvoTraSuiteUserPath);
                result.Add(currentUserCopyInfo);
            }

            return result;
        }

        private static bool getUserIsServiceAndShowWarningIfService()
        {
            var currentUserName = WindowsUserHelper.CurrentUserName;
            // The comparison ignores case, so both "SYSTEM" and "Service" count as a service
            // account. Any other name returns false and shows no dialog.
            var result = currentUserName.EqualsIgnoreCase("system")
                || currentUserName.EqualsIgnoreCase("service");
            if (result)
            {
                DialogHelper.ShowWarning("Can't add current user data to ZIP file (Current user is \"" + WindowsUserHelper.CurrentUserName + "\")\n\n" +
                "Please log off from windows and log on , then try again.");
            }
            return result;
        }

        private static IEnumerable<CopyInfoWithFiles> getFilesWithSizes(IEnumerable<CopyInfo> aCopyInfos)
        {
            List<CopyInfoWithFiles> aList;
            try
            {
                aList = new List<CopyInfoWithFiles>();
                // The list is filled inside the progress task and returned after
                // ShowRunTaskNoDelay returns.
                ProgressHelper.ShowRunTaskNoDelay("Enumerating files ...", aProgress =>
                    {
                        var cts = aProgress.GetOrCreateCTS();
                        IProgress<string> detailProgress = aProgress.DetailText;
                        foreach (var copyInfo in aCopyInfos)
                        {
                            // The token from the progress dialog lets the user stop a long
                            // recursive listing.
                            IEnumerable<string> files = FileLister.GetAllFileNames(copyInfo.SourceRootFolder, FileLister.FileListMode.Recursive, detailProgress, cts.Token);
                            if (copyInfo.MaximumFileAgeDays != null)
                            {
                                detailProgress.Report("Getting File Dates");
                                // The filtered list replaces the full list, so the size below and
                                // the entries written later cover only the kept files.
                                files = filterNewestFiles(copyInfo.MaximumFileAgeDays.Value, files);
                            }

                            long sizeBytes = FileHelperSizeCalculator.CalculateFileSizeSum(files, detailProgress);
                            // The empty folders are directories whose recursive listing finds no
                            // files. They are stored so they can be recreated as entries. This
                            // listing is not age-filtered.
                            var folderNames = FileLister.GetAllDirectoryNames(copyInfo.SourceRootFolder, FileLister.FileListMode.Recursive, detailProgress).Where(aFolder => FileLister.GetAllFileNames(aFolder, FileLister.FileListMode.Recursive).Length == 0).ToList();
                            var copyInfoWithFiles = new CopyInfoWithFiles(copyInfo, sizeBytes, files, folderNames);
                            aList.Add(copyInfoWithFiles);
                        }
                    });
                return aList;
            }
            catch (Exception anException) when (!(anException is OperationCanceledException))
            {
                throw new Exception("Error enumerating files: " + anException.Message, anException);
            }
        }

        /// <summary>
        /// Works per directory: keeps every file written within the last aMaximumFileAgeDays days,
        /// plus the three newest older files. Example with 90 days and files aged 1, 100, 120, 200
        /// and 300 days: it keeps 1, 100, 120 and 200. A folder with only old files still keeps up
        /// to three files.
        /// </summary>
        private static IEnumerable<string> filterNewestFiles(int aMaximumFileAgeDays, IEnumerable<string> aFiles)
        {
            return aFiles.GroupBy(aFileName => Path.GetDirectoryName(aFileName)).SelectMany(
                aGroup =>
                {
                    // Each file's last write time is read once, so the split and the ordering
                    // below work on the same values.
                    var allDateInfos = aGroup.Select(x => new { FileName = x, LastWriteTime = File.GetLastWriteTime(x) }).ToList();
                    var filteredCurrent = allDateInfos.Where(x => x.LastWriteTime > DateTime.Now - TimeSpan.FromDays(aMaximumFileAgeDays)).ToList();
                    // Except compares the anonymous objects by value, which removes exactly the
                    // recent entries. The remaining older files are ordered newest first.
                    var newestFiles = allDateInfos.Except(filteredCurrent).OrderByDescending(x => x.LastWriteTime).Take(3).ToList();
                    return filteredCurrent.Concat(newestFiles).Select(x => x.FileName).ToList();
                }).ToList();
        }

        private static IEnumerable<CopyInfoWithFiles> getSelectedCopyInfosFromUser(IEnumerable<CopyInfoWithFiles> aConfigAndLogFileInfos)
        {
            // Each enumerated entry becomes a checkbox labelled with its name, file count and
            // size, and starts with its IsSelectedByDefault value. The four system-data options
            // added next have a null CopyInfoWithFiles.
            var aUserOptions = aConfigAndLogFileInfos.Select(x => new UserOptionAndCopyInfoWithFiles(new UserOptionBoolVM($"{x.CopyInfo.DisplayName} ({x.Files.Count()} Files, {StringHelper.NumberOfBytesToStringWithUnit(x.SizeBytes)})", x.CopyInfo.IsSelectedByDefault), x)).ToList();
            aUserOptions.Add(new UserOptionAndCopyInfoWithFiles(fileVersionsUserOption));
            aUserOptions.Add(new UserOptionAndCopyInfoWithFiles(computerInformationUserOption));
            aUserOptions.Add(new UserOptionAndCopyInfoWithFiles(windowsEventLogUserOption));
            aUserOptions.Add(new UserOptionAndCopyInfoWithFiles(gratingReportsUserOption));

            // The dialog shows the text this callback builds. The callback also applies the
            // log-option rule whenever it runs.
            Func<string> descriptionCallback   = () => {
                // Single finds the option by reference to the static CopyInfo objects. Both log
                // entries are always in the list, so each lookup matches exactly one option.
                var allLogFilesUserOption = aUserOptions.Single(x => x.CopyInfoWithFiles?.CopyInfo == allLogFilesCopyInfo);
                var newestLogFilesUserOption = aUserOptions.Single(x => x.CopyInfoWithFiles?.CopyInfo == newestLogFilesCopyInfo);
                // Only selecting all logs clears the newest-logs option. Selecting the newest logs
                // leaves the all-logs option as it is.
                if (allLogFilesUserOption.UserOptionVM.IsSelected)
                {
                    newestLogFilesUserOption.UserOptionVM.IsSelected = false;
                }

                // The estimate is the 100 KiB base plus the sizes of the selected entries and
                // fixed allowances. Example: 2 MiB of configs plus the event log gives 102400 +
                // 2097152 + 52428800 bytes.
                long newSize = 102400; //approximate size for system data
                aUserOptions.ForEach(x => newSize += x.CopyInfoWithFiles != null && x.UserOptionVM.IsSelected ? x.CopyInfoWithFiles.SizeBytes : 0);

                if (windowsEventLogUserOption.IsSelected)
                {
                    newSize += 50*1024*1024; //50 MB
                }
                
                if (gratingReportsUserOption.IsSelected)
                {
                    newSize += 10*1024*1024; //10 MB
                }
                return "Please select which data should be zipped.\n\n" +
                "Estimated Maximum File Size: " + StringHelper.NumberOfBytesToStringWithUnit(newSize) + "\n";
            };

            // If the dialog returns false (Cancel), an OperationCanceledException ends the whole
            // run before any file is written.
            if (!GetUserOptions.ShowOkCancelDialogWithDescriptionCallback("ElvoTra Create Support ZIP " + ElvoTraApplicationNameAndVersion.ApplicationBuildVersionAndOptionalFlags, aUserOptions.Select(x=>x.UserOptionVM).ToList(), descriptionCallback))
            {
                throw new OperationCanceledException();
            }
                // Only selected entries that carry files are returned. The system-data options are
                // read later through the static fields.
                return aUserOptions.Where(x => x.UserOptionVM.IsSelected).Where(x => x.CopyInfoWithFiles != null).Select(x => x.CopyInfoWithFiles).ToList();
        }

        private static string getFileNameFromUser()
        {
            try
            {
                // The default name carries a date-and-time stamp, and the dialog opens on the
                // desktop.
                var fileName = "ElvoTraSupportFile_" + StringHelper.GetDateAndTimeStringForFileNameNoSpaces() + ".zip";
                var initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                var zipFileName = SaveFileDialog.ShowAndGetFileNameOrNull("Save ZIP File", FileFilters.ZIP, initialDirectory, fileName);
                // A null result means the dialog was dismissed, which is treated as cancellation.
                if (zipFileName == null)
                {
                    throw new OperationCanceledException();
                }

                return zipFileName;
            }
            catch (Exception anException) when (!(anException is OperationCanceledException))
            {
                throw new Exception("Error opening save as dialog: " + anException.Message, anException);
            }

        }

        private static List<string> createZIPFile(IEnumerable<CopyInfoWithFiles> aCopyInfoWithFiles, string aZIPFileName)
        {
            var errorList = new List<string>();
            try
            {
                // ZipArchiveMode.Create through ZipFile.Open does not overwrite an existing file,
                // so an old file at this path is removed first.
                if (System.IO.File.Exists(aZIPFileName))
                {
                    System.IO.File.Delete(aZIPFileName);
                }

                // All entries are written inside this using block, and the archive is completed
                // when it is disposed after the license request step.
                using (var aZIP = ZipFile.Open(aZIPFileName, ZipArchiveMode.Create))
                {
                    ProgressHelper.ShowRunTask("Creating ZIP File", aProgress =>
                    {
                        // The steps run in a fixed order and the progress texts are cleared
                        // between them. The version step has no local catch, so a failure there
                        // goes to the outer catch and fails the whole save.
                        addConfigAndLogFilesToZIPFile(aProgress, aCopyInfoWithFiles, errorList, aZIP);
                        aProgress.Clear();
                        addElvoTraSuiteVersionToZIP(aZIP);
                        aProgress.Clear();
                        addFileVersionsToZIPFile(aProgress, errorList, aZIP);
                        aProgress.Clear();
                        addComputerInfosToZIPFile(aProgress, errorList, aZIP);
                        aProgress.Clear();
                        addWindowsEventLogToZIPFile(aProgress, errorList, aZIP);
                        aProgress.Clear();
                        addGratingReportsToZIPFile(aProgress, errorList, aZIP);
                        aProgress.Clear();
                        // License information is added on every run, whatever the user selected,
                        // and gets only the main progress text.
                        addLicenseInfoToZIPFile(aProgress.MainText, errorList, aZIP);
                    });
                    // This step runs after the progress task has finished, but still inside the
                    // open archive.
                    addLicenseRequestToZIPFile(errorList, aZIP);
                }
            }
            catch (Exception anException)
            {
                throw new Exception("Error saving ZIP file.", anException);
            }
            return errorList;
        }

        private static void addConfigAndLogFilesToZIPFile(ICombinedProgress aProgress, IEnumerable<CopyInfoWithFiles> aCopyInfoWithFiles, List<string> errorList, ZipArchive newZIPArchive)
        {
            // The step total is the file count of all selected entries. Each processed file moves
            // the bar forward by one step.
            var progressReportSteps = getProgressReportSteps(aCopyInfoWithFiles, aProgress.Percentage);
            aProgress.MainText.Report("Collecting configuration and log files ...");
            foreach (var copyInfoWithFiles in aCopyInfoWithFiles)
            {
                CopyInfo copyInfo = copyInfoWithFiles.CopyInfo;
                string rootFolder = copyInfo.TargetRootFolder;
                foreach (var emptyFolder in copyInfoWithFiles.EmptyFolders)
                {
                    // Takes the part of the path after SourceRootFolder, so each listed path must
                    // start with that root string.
                    var zipFileNameWithoutRootFolder = emptyFolder.Substring(copyInfo.SourceRootFolder.Length, emptyFolder.Length - copyInfo.SourceRootFolder.Length);
                    // The entry name ends with a separator. This creates an empty entry that keeps
                    // the empty folder in the archive.
                    string completeZIPFileName = rootFolder + "\\" + zipFileNameWithoutRootFolder + "\\";
                    newZIPArchive.CreateEntry(completeZIPFileName);
                }

                foreach (var fileName in copyInfoWithFiles.Files)
                {                    
                    var zipFileNameWithoutRootFolder = fileName.Substring(copyInfo.SourceRootFolder.Length, fileName.Length - copyInfo.SourceRootFolder.Length);
                    string completeZIPFileName = rootFolder + "\\" + zipFileNameWithoutRootFolder;
                    try
                    {
                        newZIPArchive.CreateEntryFromFile(fileName, completeZIPFileName);
                    }
                    catch (IOException)
                    {
                        var aTempFileName = FileHelper.GetElvoTraTempFileName(".tmp");
                        try
                        {
                            File.Copy(fileName, aTempFileName);
                            newZIPArchive.CreateEntryFromFile(aTempFileName, completeZIPFileName);
                            File.Delete(aTempFileName);
                        }
                        catch (Exception anException)
                        {
                            errorList.Add(completeZIPFileName + " (" + anException.Message + ")");
                        }
                    }

                    // Progress moves forward whether or not the file was added, so the step count
                    // stays equal to the file count.
                    progressReportSteps.AddToCurrentStep(1);
                    aProgress.DetailText.Report(completeZIPFileName);
                }
            }
        }

        private static ProgressReportSteps getProgressReportSteps(IEnumerable<CopyInfoWithFiles> aCopyInfoWithFiles, IProgress<IProgressReportPercentage> aProgressSteps)
        {
            int count = 0;
            foreach (var copyInfoWithFiles in aCopyInfoWithFiles)
            {
                // Counts every file of every entry. This must match the number of AddToCurrentStep
                // calls in the loop above.
                count += copyInfoWithFiles.Files.Count();
            }

            var progressReportSteps = new ProgressReportSteps(count, aProgressSteps);
            return progressReportSteps;
        }

        private static void addElvoTraSuiteVersionToZIP(ZipArchive aZIP)
        {
            // The version text is written to a temporary file, added under SystemInformation, and
            // then the temporary file is deleted.
            var tmpFileName = FileHelper.GetElvoTraTempFileName(".tmp");
            var version = VersionHelper.GetRunningVersionString();
            File.WriteAllText(tmpFileName, version);
            aZIP.CreateEntryFromFile(tmpFileName, "SystemInformation\\ElvoTraSuiteVersion.txt");
            File.Delete(tmpFileName);
        }

        private static void addFileVersionsToZIPFile(ICombinedProgress aProgress, List<string> aErrorList, ZipArchive aZIP)
        {
            if (fileVersionsUserOption.IsSelected)
            {
                aProgress.MainText.Report("Getting File Versions ...");
                try
                {
                    // The helper writes a temporary file, which is added and then deleted. On
                    // failure the full exception text goes into the error list and the archive
                    // continues.
                    string fileVersionsFileName = FileVersionsHelper.CreateTempFileVersionsFileAndGetFileName(aProgress.DetailText);
                    aZIP.CreateEntryFromFile(fileVersionsFileName, @"SystemInformation\FileVersions.txt");
                    System.IO.File.Delete(fileVersionsFileName);
                }
                catch (Exception anException)
                {
                    aErrorList.Add("File Versions: " + anException.ToString());
                }
            }
        }

        private static void addComputerInfosToZIPFile(ICombinedProgress aProgress, List<string> aErrorList, ZipArchive aZIP)
        {
            if (computerInformationUserOption.IsSelected)
            {
                aProgress.MainText.Report("Getting Computer Infos ...");
                try
                {
                    // Same pattern as the file versions: build a temporary file, add it, delete
                    // it, and record any failure.
                    string computerInfosFileName = SystemInfoHelper.CreateTempComputerInfosFileAndGetFileName(aProgress.DetailText);
                    aZIP.CreateEntryFromFile(computerInfosFileName, @"SystemInformation\ComputerInfos.txt");
                    System.IO.File.Delete(computerInfosFileName);
                }
                catch (Exception anException)
                {
                    aErrorList.Add("Computer Infos: " + anException.ToString());
                }
            }
        }

        private static void addWindowsEventLogToZIPFile(ICombinedProgress aProgress, List<string> errorList, ZipArchive aZIP)
        {
            if (windowsEventLogUserOption.IsSelected)
            {
                // The helper gets the error list, so event log failures show up in the final
                // warning along with the others.
                WindowsEventHelper.AddWindowsEventLogToZIPFile(aProgress, errorList, aZIP);
            }
        }
        private static void addGratingReportsToZIPFile(ICombinedProgress aProgress, List<string> errorList, ZipArchive aZIP)
        {
            if (gratingReportsUserOption.IsSelected)
            {
                try
                {
                    // The grating reports are built as a separate ZIP file and stored as one
                    // nested entry at the archive root. The entry name comes from
                    // CreateZIPFileNameWithDate.
                    string gratingReportsFileName = FileHelper.GetElvoTraTempFileName(".zip");
                    CalibrationDataExporter.CreateZIPFromAllNewestGratings(gratingReportsFileName,aProgress);
                    aZIP.CreateEntryFromFile(gratingReportsFileName, CalibrationDataExporter.CreateZIPFileNameWithDate());
                }
                catch (Exception anException)
                {
                    errorList.Add("Grating Reports: " + anException.ToString());
                }
            }
        }

        private static void addLicenseInfoToZIPFile(IProgress<string> aProgress, List<string> aErrorList, ZipArchive aZIP)
        {
            aProgress.Report("Getting ElvoTra License Information ...");
            try
            {
                // A null file name means no license information file exists, and nothing is added.
                var elvotraLicenseInfoFileName = LicenseInfoHelper.CreateElvoTraLicenseInformationFileAndGetFileNameOrNull();
                if (elvotraLicenseInfoFileName != null)
                {
                    aZIP.CreateEntryFromFile(elvotraLicenseInfoFileName, @"SystemInformation\LicenseInfos.txt");
                    File.Delete(elvotraLicenseInfoFileName);
                }
            }
            catch (Exception anException)
            {
                aErrorList.Add("License Infos: " + anException.ToString());
            }
        }

        private static void addLicenseRequestToZIPFile(List<string> aErrorList, ZipArchive aZIP)
        {
            try
            {
                // Licenses are reloaded before they are checked.
                LicenseProvider.LoadLicenses();
                var aLicenses = LicenseProvider.Licenses;
                var licensesContainsPlusRequest = aLicenses.Any(x => !x.IsTemporary && x.HasFeature(LicenseFeature.PlusRequest));


                var licensesContainsRequestOrNotInstalled = aLicenses.Any(x => x.License.SystemID != null);
                // A request is added only if at least one license has a SystemID and no
                // non-temporary license has the PlusRequest feature. Example: a single
                // non-temporary license with a SystemID and no PlusRequest feature produces
                // PlusRequest.txt.
                if (!licensesContainsRequestOrNotInstalled || licensesContainsPlusRequest)
                {
                    return;
                }

                string requestStr = createPlusRequest(aLicenses);
                var requestFile = FileHelper.GetElvoTraTempFileName(".tmp");
                System.IO.File.WriteAllText(requestFile, requestStr);
                aZIP.CreateEntryFromFile(requestFile, @"SystemInformation\PlusRequest.txt");
                System.IO.File.Delete(requestFile);
            }
            catch (Exception anException)
            {
                aErrorList.Add("Plus Request: " + anException.ToString());
            }

        }

        private static string createPlusRequest(IReadOnlyList<LicenseEntry> aLicenses)
        {
            // Only non-temporary licenses go into the request. The user info holds just "System
            // License" and the Desktop kind, and the request also includes every network
            // interface.
            var licensesFromLicenseFiles = aLicenses.Where(x => !x.IsTemporary).Select(x => x.License).ToList();
            var requestInfo = new RequestUserInfo("System License", null, null, null, null, null, RequestedSoftwareKind.Desktop);
            string requestStr = RequestCreator.CreateRequest(licensesFromLicenseFiles, requestInfo, NetworkInterfaceInfo.GetAllNetworkInterfaces());
            return requestStr;
        }

        /// <summary>
        /// Extension method on the list returned by createZIPFile. Each error is placed on its own
        /// line in a single warning; an empty list shows a success message instead.
        /// </summary>
        private static void showSuccessfulOrError(this List<string> errorList)
        {
            if (errorList.Count > 0)
            {
                string anError = "";
                errorList.ForEach(aErrorEntry => anError = anError + aErrorEntry + "\n");
                DialogHelper.ShowWarning("Created the ZIP file.\n\nWarning: Could not add the following data to the zip file:\n\n" + anError);
                return;
            }

            DialogHelper.ShowInformation("Successfully created the ZIP file");
        }
    }
}
