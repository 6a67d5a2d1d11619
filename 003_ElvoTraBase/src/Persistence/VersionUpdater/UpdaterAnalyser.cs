/*
 * Looks in older-version locations for files and folders that are missing at their targets and
 * returns them as copy proposals. AnalyseUpdateList creates an analyser and runs analyse, which
 * handles single objects, then wildcard file targets, then wildcard folder targets. It then
 * reorders the proposals by source version number, highest first, and pre-checks the highest
 * group. Each target's source infos are tried in list order, so earlier sources take precedence.
 * The wildcard scans store their exceptions in a shared per-instance list instead of failing, and
 * those exceptions become the result's error string.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

#endregion

namespace ElvoTra.Base.Persistence.VersionUpdater
{
    public class UpdaterAnalyser
    {
        /// <summary>
        /// ErrorString stays null unless at least one exception was recorded.
        /// </summary>
        public record Result(IEnumerable<SourceAndTargetVM> Results, string ErrorString);

        /// <summary>
        /// Only the wildcard scans fill this list. Exceptions in the single-object path are not
        /// caught and leave AnalyseUpdateList.
        /// </summary>
        private readonly List<Exception> exceptions = new List<Exception>();

        private readonly List<UpdaterTargetBase> updaterTargets;

        private UpdaterAnalyser(List<UpdaterTargetBase> aUpdaterTargets)
        {
            this.updaterTargets = aUpdaterTargets;
        }

        public static Result AnalyseUpdateList(List<UpdaterTargetBase> aUpdaterTargets)
        {
            var analyser = new UpdaterAnalyser(aUpdaterTargets);
            var results = analyser.analyse();
            // Example: proposals with version numbers 3, 5, 5 give the groups [5, 5] and [3].
            // Flattening them gives the order 5, 5, 3, and only the two version-5 entries get
            // checked.
            var lastVersionResults = results.GroupBy(x => x.SourceVersionNumber).OrderByDescending(x => x.Key).ToList();
            results = lastVersionResults.SelectMany(x => x).ToList();
            lastVersionResults.FirstOrNull()?.ForEach(x => x.IsChecked = true);

            string errorString = null;
            if (analyser.exceptions.Count > 0)
            {
                // Each exception's full text, joined with CRLF.
                errorString = analyser.exceptions.Select(e => e.ToString()).StringListToString("\r\n");
            }

            return new Result(results, errorString);
        }

        private List<SourceAndTargetVM> analyse()
        {
            var resultList = new List<SourceAndTargetVM>();
            // No targets means no proposals and no error string.
            if (this.updaterTargets.Count == 0)
            {
                return resultList;
            }

            // collect all files depending on explicit file information with source names and target names
            this.updaterTargets.OfType<UpdaterTargetSingleObject>().ForEach(aSingleObject =>
            {
                // Null when no source exists or the target is already present.
                var SourceAndTargetVM = getNewestFileOrFolderFromOlderVersions(aSingleObject);
                if (SourceAndTargetVM != null)
                {
                    resultList.Add(SourceAndTargetVM);
                }
            });

            // collect all files depending on wild card search pattern with source folder names and target folder names
            this.updaterTargets.OfType<UpdaterTargetWildCardFiles>().ForEach(aWildCardInfo =>
            {
                var newSourceAndTarget = getNewestFileFromOlderVersionsWildCardFiles(aWildCardInfo);
                resultList.AddRange(newSourceAndTarget);
            });

            // collect all folders depending on wild card search pattern with source folder names and target folder names
            this.updaterTargets.OfType<UpdaterTargetWildCardFolders>().ForEach(aWildCardInfo =>
            {
                var newSourceAndTarget = getNewestFileFromOlderVersionsWildCardFolders(aWildCardInfo);
                resultList.AddRange(newSourceAndTarget);
            });

            return resultList;
        }

        /// <summary>
        /// Returns a proposal for the first source in the list whose file or folder exists, holding
        /// a single pair. If the target already exists, every iteration skips the source, so the
        /// result is null. It also returns null when the object is neither a single file nor a
        /// single folder.
        /// </summary>
        private static SourceAndTargetVM getNewestFileOrFolderFromOlderVersions(UpdaterTargetSingleObject aSingleObjectInfo)
        {
            foreach (var sourceInfo in aSingleObjectInfo.SourceInfoList)
            {
                if (aSingleObjectInfo is UpdaterTargetSingleFile fileInfo)
                {
                    var targetFileName = fileInfo.TargetFileNameWithPath;
                    // The target is the same for every source, so an existing target rules out all
                    // of them.
                    if (File.Exists(targetFileName))
                    {
                        continue;
                    }
                    var sourceFileName = getSourceFileName(sourceInfo, targetFileName);
                    if (File.Exists(sourceFileName))
                    {
                        var targetInfo = new SourceAndTargetFile(sourceFileName, targetFileName);
                        return new SourceAndTargetVM(new SourceAndTarget[] { targetInfo }, aSingleObjectInfo.TargetDescription, sourceInfo.SourceVersion, sourceInfo.SourceVersionNumber);
                    }
                }

                if (aSingleObjectInfo is UpdaterTargetSingleFolder folderInfo)
                {
                    var targetFolderName = folderInfo.TargetFolderName;
                    if (Directory.Exists(targetFolderName))
                    {
                        continue;
                    }
                    var sourceFolderName = getSourceFolderName(sourceInfo, targetFolderName);
                    if (Directory.Exists(sourceFolderName))
                    {
                        var targetInfo = new SourceAndTargetFolder(sourceFolderName, targetFolderName);
                        return new SourceAndTargetVM(new SourceAndTarget[] { targetInfo }, aSingleObjectInfo.TargetDescription, sourceInfo.SourceVersion, sourceInfo.SourceVersionNumber);
                    }
                }
            }

            return null;
        }

        private static string getSourceFolderName(UpdaterSourceBase aSourceInfo, string aTargetFolderName)
        {
            string folderName;
            if (aSourceInfo is UpdaterSourceByRootFolder byRootFolderInfo)
            {
                // Example: target folder "C:\App\Data" has the name "Data", so root "D:\Old\"
                // gives "D:\Old\Data\". The root is concatenated without a separator, so it has to
                // end with one.
                var sourceFolder = new DirectoryInfo(aTargetFolderName).Name + "\\";
                folderName = byRootFolderInfo.SourceRootFolder + sourceFolder;
            }
            else if (aSourceInfo is UpdaterSourceByFolderName byFolderNameInfo)
            {
                folderName = byFolderNameInfo.SourceFolderName;
            }
            else
            {
                // Other source kinds throw here, and nothing in the single-object path catches it.
                throw new Exception("Not implemented");
            }
            return folderName;
        }

        private static string getSourceFileName(UpdaterSourceBase aSourceInfo, string aTargetFileName)
        {
            string fileName;
            if (aSourceInfo is UpdaterSourceByFileName byFileInfo)
            {
                fileName = byFileInfo.SourceFileName;
            }
            else if (aSourceInfo is UpdaterSourceByRootFolder byRootFolderInfo)
            {
                // Example: root "D:\Old\" and target "C:\App\cfg.xml" give "D:\Old\cfg.xml".
                fileName = byRootFolderInfo.SourceRootFolder + Path.GetFileName(aTargetFileName);
            }
            else
            {
                throw new Exception("Not implemented");
            }
            return fileName;
        }

        /// <summary>
        /// Creates at most one proposal per source version, holding every matching file whose
        /// target is missing. It stops at the first source directory that has any match.
        /// </summary>
        private List<SourceAndTargetVM> getNewestFileFromOlderVersionsWildCardFiles(UpdaterTargetWildCardFiles aInfo)
        {
            var resultList = new List<SourceAndTargetVM>();

            foreach (var sourceInfo in aInfo.SourceInfoList)
            {
                // The cast is outside the try block, so a source that is not root-folder based
                // throws InvalidCastException to the caller.
                var byRootFolder = (UpdaterSourceByRootFolder)sourceInfo;
                try
                {
                    // The directory part that FileHelper derives from SourceRootFolder, with a
                    // trailing backslash. This differs from the folder scan, which uses
                    // SourceRootFolder directly.
                    var sourceDir = FileHelper.GetDirectoryNameOrThrow(byRootFolder.SourceRootFolder) + "\\";
                    if (!Directory.Exists(sourceDir))
                    {
                        continue;
                    }

                    // Directory.GetFiles searches only the top directory here.
                    var files = Directory.GetFiles(sourceDir, aInfo.WildCardString);
                    var sourceAndTargetList = new List<SourceAndTarget>();
                    // Example: target description "Settings" and source version "V2" give
                    // "Settings (V2)".
                    var sourceDescription = aInfo.TargetDescription + " (" + sourceInfo.SourceVersion + ")";
                    foreach (string newFile in files)
                    {
                        var fileNameOnly = Path.GetFileName(newFile);
                        string newTargetFile = aInfo.TargetPath + fileNameOnly;
                        // Files whose target already exists are left out of the proposal.
                        if (fileNameOnly != "" && !File.Exists(newTargetFile))
                        {
                            SourceAndTargetFile result = new SourceAndTargetFile(newFile, newTargetFile, sourceDescription);
                            sourceAndTargetList.Add(result);
                        }
                    }
                    if (sourceAndTargetList.Any())
                    {
                        var resultVM = new SourceAndTargetVM(sourceAndTargetList.ToArray(), aInfo.TargetDescription, sourceInfo.SourceVersion, sourceInfo.SourceVersionNumber);
                        resultList.Add(resultVM);
                    }

                    // Matches end the search even when every target already existed, so older
                    // sources are not consulted.
                    if (files.Length > 0)
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    // Any failure is recorded, and the next source is tried.
                    exceptions.Add(e);
                }
            }

            return resultList;
        }

        /// <summary>
        /// Unlike the file scan, this creates one proposal per missing folder, all from the first
        /// source root that has any matching folder.
        /// </summary>
        private List<SourceAndTargetVM> getNewestFileFromOlderVersionsWildCardFolders(UpdaterTargetWildCardFolders aInfo)
        {
            var resultList = new List<SourceAndTargetVM>();

            foreach (var sourceInfo in aInfo.SourceInfoList)
            {
                var byRootFolder = (UpdaterSourceByRootFolder)sourceInfo;
                try
                {
                    // The root itself is searched, with no directory-name step.
                    if (!Directory.Exists(byRootFolder.SourceRootFolder))
                    {
                        continue;
                    }

                    var folders = Directory.GetDirectories(byRootFolder.SourceRootFolder, aInfo.WildCardString);
                    foreach (var newFolderName in folders)
                    {
                        var folderNameOnly = Path.GetFileName(newFolderName);
                        var newTargetFolderName = aInfo.TargetPath + folderNameOnly;
                        if (newTargetFolderName != "" && !Directory.Exists(newTargetFolderName))
                        {
                            var description = folderNameOnly;
                            // Example: folder "Plugins" with target description "Extensions"
                            // becomes "Extensions (Plugins)". Without a description, the result is
                            // just "Plugins".
                            if (!string.IsNullOrWhiteSpace(aInfo.TargetDescription))
                            {
                                description = aInfo.TargetDescription + " (" + description + ")";
                            }

                            var result = new SourceAndTargetFolder(newFolderName, newTargetFolderName);
                            var resultVM = new SourceAndTargetVM(new SourceAndTarget[] { result }, description, sourceInfo.SourceVersion, sourceInfo.SourceVersionNumber);
                            resultList.Add(resultVM);
                        }
                    }
                    // Any matching folder stops the search, even if all of them already exist at
                    // the target.
                    if (folders.Length > 0)
                    {
                        break;
                    }
                }
                catch (Exception e) when (FileExceptionHandler.IsFileException(e))
                {
                    exceptions.Add(e);
                }
            }

            return resultList;
        }
    }
}
