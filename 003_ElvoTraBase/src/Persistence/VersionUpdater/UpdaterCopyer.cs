/*
 * Copies the user-selected legacy files and folders into their new locations and reports the
 * outcome. CopyAsync keeps only the checked entries, flattens their source/target pairs and splits
 * them by type. It copies every file first and then every folder. Each loop records a message for
 * a failed item and carries on, and the two partial results are merged into one Result. In
 * interactive mode the user is asked before an existing target is overwritten; silent mode never
 * asks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ElvoTra.Base.Persistence.VersionUpdater
{
    public static class UpdaterCopyer
    {
        /// <summary>
        /// Exceptions holds formatted messages, not exception objects. From CopyAsync,
        /// CopiedTargetFiles holds the target file paths followed by the target folder paths.
        /// </summary>
        public record Result(string[] Exceptions, string[] CopiedTargetFiles);

        /// <summary>
        /// This calls CopyAsync with its default of false for aIsSilent, so overwrite questions are
        /// shown while ProgressHelper displays progress.
        /// </summary>
        public static Result CopyShowProgressAskUserForOverwrite(IEnumerable<SourceAndTargetVM> aVersionUpdateList)
        {
            return ProgressHelper.ShowNoDelay("Copying Settings from older Versions", () => CopyAsync(aVersionUpdateList));
        }

        private static async Task<Result> copyFiles(List<SourceAndTargetFile> aList, bool aIsSilent)
        {
            var aCopiedTargetFiles = new List<string>();

            var aExceptions = new List<string>();
            foreach (var aSourceAndTarget in aList)
            {
                try
                {
                    // Answering No or Cancel skips the item, and it then appears in neither the
                    // copied list nor the exception list.
                    if (!aIsSilent && File.Exists(aSourceAndTarget.TargetFileName))
                    {
                        var aAnswer = DialogHelper.ShowYesNo($"Target file already exists:\n\n{Path.GetFileName(aSourceAndTarget.TargetFileName)}\"\nin Path\n\"{FileHelper.GetDirectoryNameOrThrow(aSourceAndTarget.TargetFileName)}\"\n\nDo you want to overwrite this file ?", "ElvoTra Question", ElvoTraDialogIcon.Question, null);
                        if (aAnswer.IsNoOrCancel())
                        {
                            continue;
                        }
                    }

                    // The target directory is created first, because File.Copy fails when the
                    // target directory is missing.
                    var aTargetPath = FileHelper.GetDirectoryNameOrThrow(aSourceAndTarget.TargetFileName);
                    if (!Directory.Exists(aTargetPath))
                    {
                        Directory.CreateDirectory(aTargetPath);
                    }

                    var aTask = Task.Run(() =>
                    {
                        // Overwrite is allowed only in an interactive run, where the user agreed
                        // to it; a silent run refuses to overwrite an existing target.
                        File.Copy(aSourceAndTarget.SourceFileName, aSourceAndTarget.TargetFileName, !aIsSilent);
                    });

                    // A silent run does not need the captured context. An interactive run keeps
                    // it, because the next iteration may show a dialog.
                    if (aIsSilent)
                    {
                        await aTask.ConfigureAwait(false);
                    }
                    else
                    {
                        await aTask;
                    }

                    // A target is recorded only after its copy task has finished without throwing.
                    aCopiedTargetFiles.Add(aSourceAndTarget.TargetFileName);
                }
                catch (Exception e) when (FileExceptionHandler.IsFileException(e))
                {
                    // Only exceptions that FileExceptionHandler.IsFileException accepts are caught
                    // here; any other exception leaves the loop and propagates out of CopyAsync.
                    aExceptions.Add($"Could not copy the File\n\n\"{aSourceAndTarget.SourceFileName}\"\n\nto\n\n\"{aSourceAndTarget.TargetFileName}\"\n\nDetails: {e}");
                }
            }
            return new Result(aExceptions.ToArray(), aCopiedTargetFiles.ToArray());
        }

        private static async Task<Result> copyFolders(List<SourceAndTargetFolder> aList, bool aIsSilent)
        {
            var aCopiedTargetFolders = new List<string>();

            var aExceptions = new List<string>();
            foreach (var aSourceAndTarget in aList)
            {
                try
                {
                    if (!aIsSilent && Directory.Exists(aSourceAndTarget.TargetFolderName))
                    {
                        var aAnswer = DialogHelper.ShowYesNo($"Target folder already exists:\n\n{Path.GetFileName(aSourceAndTarget.TargetFolderName)}\"\n\nDo you want to overwrite files in this folder ?", "ElvoTra Question", ElvoTraDialogIcon.Question, null);
                        if (aAnswer.IsNoOrCancel())
                        {
                            continue;
                        }
                    }

                    // A folder target is the directory itself, so it is created directly rather
                    // than through its parent.
                    var aTargetPath = aSourceAndTarget.TargetFolderName;
                    if (!Directory.Exists(aTargetPath))
                    {
                        Directory.CreateDirectory(aTargetPath);
                    }

                    var aTask = Task.Run(() =>
                    {
                        // The folder copy is always run with this flag, whether or not the run is
                        // silent.
                        FileHelper.CopyDirectoryOverwriteExistingFiles(aSourceAndTarget.SourceFolderName, aTargetPath, true);
                    });

                    if (aIsSilent)
                    {
                        await aTask.ConfigureAwait(false);
                    }
                    else
                    {
                        await aTask;
                    }

                    aCopiedTargetFolders.Add(aTargetPath);
                }
                catch (Exception e)
                {
                    // Unlike copyFiles, this catch takes every exception, so a failed folder never
                    // stops the remaining folders.
                    aExceptions.Add($"Could not copy the Folder\n\n\"{aSourceAndTarget.SourceFolderName}\"\n\nto\n\n\"{aSourceAndTarget.TargetFolderName}\"\n\nDetails: {e}");
                }
            }
            return new Result(aExceptions.ToArray(), aCopiedTargetFolders.ToArray());
        }

        public static async Task<Result> CopyAsync(IEnumerable<SourceAndTargetVM> aVersionUpdateList, bool aIsSilent = false)
        {
            // Unchecked entries are dropped. Pairs that are neither SourceAndTargetFile nor
            // SourceAndTargetFolder are dropped by the two OfType filters below.
            var aSourceAndTargets = aVersionUpdateList.Where(x => x.IsChecked).SelectMany(x => x.SourceAndTargets).ToList();
            var aSourceAndTargetFiles = aSourceAndTargets.OfType<SourceAndTargetFile>().ToList();
            var aSourceAndTargetFolders = aSourceAndTargets.OfType<SourceAndTargetFolder>().ToList();

            // The awaits run in sequence, so all files are copied before any folder.
            var aCopyFilesResult = aIsSilent ? await copyFiles(aSourceAndTargetFiles, aIsSilent).ConfigureAwait(false) : await copyFiles(aSourceAndTargetFiles, aIsSilent);
            var aCopyFoldersResult = aIsSilent ? await copyFolders(aSourceAndTargetFolders, aIsSilent).ConfigureAwait(false) : await copyFolders(aSourceAndTargetFolders, aIsSilent);

            return new Result(aCopyFilesResult.Exceptions.Concat(aCopyFoldersResult.Exceptions).ToArray(), aCopyFilesResult.CopiedTargetFiles.Concat(aCopyFoldersResult.CopiedTargetFiles).ToArray());
        }
    }
}
