/*
 * Keeps a most-recently-used list of file paths for each file extension, stores each list as its
 * own text file, and builds WPF menu entries from it. Every public call first reloads that
 * extension's list from disk into a shared static dictionary. When the file exists, it replaces
 * the copy in memory. The call then changes the list and saves it back. Lists are kept oldest
 * first, and GetRecentFiles reverses them so menus show the newest first. Menu items and their
 * separator share one tag, so a later rebuild can find and remove them before adding new ones.
 * Failures are logged as warnings, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElvoTra.Base.UserManagement;

namespace ElvoTra.Base.Persistence
{
    public static class RecentFiles
    {
        #region Fields

        /// <summary>
        /// Maps an extension without its dot (e.g. "txt") to paths ordered oldest at index 0,
        /// newest at the end.
        /// </summary>
        private static readonly Dictionary<string, List<string>> recentFileDict = new Dictionary<string, List<string>>();
        private static readonly int maxNumRecentFiles = 20;
        private static readonly string menuItemTagForRecentEntries = "Recent";

        #endregion Fields

        #region Methods

        public static void AddFileName(string aFullFileName)
        {
            try
            {
                if (aFullFileName == null) return;
                
                // Paths without an extension are ignored, since the extension chooses both the
                // list and its storage file name.
                var extension = getFileExtensionWithoutPoint(aFullFileName);
                if(string.IsNullOrWhiteSpace(extension)) return;

                loadOrCreateRecentFileListForExtension(extension);
                // Remove then Add moves a known path to the end, so a reopened file becomes newest
                // without a duplicate; matching is exact string equality, so paths differing only
                // in case are kept apart.
                recentFileDict[extension].Remove(aFullFileName);
                recentFileDict[extension].Add(aFullFileName);
                ensureMaxNumRecentFiles(extension);
                saveRecentFiles(extension);
            }
            catch (Exception exc)
            {
                Logger.LogWithCall(exc.ToString(), LogLevel.Warning);
            }
        }

        public static List<string> GetRecentFiles(string aExtensionWithoutPoint)
        {
            try
            {
                loadOrCreateRecentFileListForExtension(aExtensionWithoutPoint);
                // ToList copies, so the Reverse below does not reorder the stored list.
                var list = recentFileDict[aExtensionWithoutPoint].ToList();
                list.Reverse();
                return list;
            }
            catch (Exception exc)
            {
                Logger.LogWithCall(exc.ToString(), LogLevel.Warning);
                // On failure callers get an empty list, which produces no menu entries and no
                // separator.
                return new List<string>();
            }
        }

        public static void AddRecentFileMenuItems(MenuItem aParentFileMenu, string aFileExtensionWithoutPoint, Action<string> aRecentFileAction, UserRight aUserRightToCheck)
        {
            try
            {
                // Clearing the old tagged entries first keeps repeated calls from stacking
                // duplicates.
                removeAllRecentMenuItemEntries(aParentFileMenu);
                var recentFiles = GetRecentFiles(aFileExtensionWithoutPoint);
                addSeparatorToMenuIfAnyRecentFiles(aParentFileMenu, recentFiles);
                // Numbering starts at 1, so the newest file is shown as "1 ...".
                var recentFilesIndex = 1;
                foreach (var recentFile in recentFiles)
                {
                    var rememberedRecentFile = recentFile;
                    var menuItem = new MenuItem();
                    menuItem.Icon = aParentFileMenu.TryFindResource("IconArrowRight");
                    // The folder with a trailing backslash and the file name are passed to the
                    // string helper with a limit of 50.
                    menuItem.Header = $"{recentFilesIndex} {StringHelper.CombineTruncateStringsInMiddleWithDotsIfTooLong(FileHelper.GetDirectoryNameOrThrow(rememberedRecentFile) + "\\", Path.GetFileName(rememberedRecentFile), 50)}";
                    menuItem.Tag = menuItemTagForRecentEntries;
                    menuItem.Command = new ActionCommand(() =>
                    {
                        // The path is checked again at click time; a missing file is dropped from
                        // the list and its file, but this menu item stays until the next rebuild.
                        if (checkFileExistsAndRemoveIfNot(rememberedRecentFile))
                        {
                            aRecentFileAction(rememberedRecentFile);
                        }
                        else
                        {
                            DialogHelper.ShowInformation("File no longer exists.", "ElvoTra Information");
                        }
                    }, aUserRightToCheck);

                    aParentFileMenu.Items.Add(menuItem);
                    recentFilesIndex++;
                }
            }
            catch (Exception exc)
            {
                Logger.LogWithCall(exc.ToString(), LogLevel.Warning);
            }
        }

        private static void ensureMaxNumRecentFiles(string aExtensionWithoutPoint) //private recentFileOrder begins at index=0 with the oldest 
        {
            var recentFiles = recentFileDict[aExtensionWithoutPoint];
            // E.g. 21 entries: Skip(1) drops the oldest and keeps the 20 newest, and the new list
            // replaces the dictionary entry.
            if (recentFiles.Count > maxNumRecentFiles)
            {
                recentFiles = recentFiles.Skip(recentFiles.Count - maxNumRecentFiles).ToList();
                recentFileDict[aExtensionWithoutPoint] = recentFiles;
            }
        }

        private static void loadOrCreateRecentFileListForExtension(string aExtensionWithoutPoint)
        {
            // The copy on disk wins whenever its file exists; a missing or unreadable file leaves
            // the list in memory as it is.
            tryLoadRecentFiles(aExtensionWithoutPoint);
            if (!recentFileDict.ContainsKey(aExtensionWithoutPoint))
            {
                recentFileDict.Add(aExtensionWithoutPoint, new List<string>());
            }
        }

        private static void tryLoadRecentFiles(string aExtensionWithoutPoint)
        {
            // The folder path is joined directly, e.g. giving "...RecentFiles_txt.txt", so it must
            // already end with a separator.
            var filename = ElvoTraDirectories.ElvoTraRecentFilesPath + "RecentFiles_" + aExtensionWithoutPoint + ".txt";
            try
            {
                if (File.Exists(filename))
                {
                    // Blank lines are skipped so they never turn into empty menu entries.
                    var loadedFiles = File.ReadAllLines(filename).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                    recentFileDict.Remove(aExtensionWithoutPoint);
                    recentFileDict.Add(aExtensionWithoutPoint, loadedFiles);
                }
            }
            catch
            {
                Logger.Log("RecentFiles: could not load \"" + filename + "\"", LogLevel.Warning);
            }
        }

        private static void saveRecentFiles(string aExtensionWithoutPoint)
        {
            var filename = ElvoTraDirectories.ElvoTraRecentFilesPath + "RecentFiles_" + aExtensionWithoutPoint + ".txt";
            try
            {
                // The folder is created on the first save.
                string directoryName = FileHelper.GetDirectoryNameOrThrow(filename);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
                File.WriteAllLines(filename, recentFileDict[aExtensionWithoutPoint].ToArray());
            }
            catch
            {
                Logger.Log("RecentFiles: could not save \"" + filename + "\"", LogLevel.Warning);
            }
        }

        private static void removeAllRecentMenuItemEntries(MenuItem aParentFileMenu)
        {
            var toDelete = new List<object>();
            foreach (var item in aParentFileMenu.Items)
            {
                var element = item as FrameworkElement;
                // Both MenuItem and Separator are FrameworkElements, so one tag check finds
                // entries and the separator.
                if (element != null && element.Tag != null && element.Tag.Equals(menuItemTagForRecentEntries))
                {
                    toDelete.Add(element);
                }
            }
            // Items are removed only after the loop, because changing Items while iterating over
            // it would throw.
            foreach (var obj in toDelete)
            {
                aParentFileMenu.Items.Remove(obj);
            }
        }

        private static void addSeparatorToMenuIfAnyRecentFiles(MenuItem aParentFileMenu, List<string> aRecentFiles)
        {
            if (aRecentFiles.Any())
            {
                var separator = new Separator();
                separator.Tag = menuItemTagForRecentEntries;
                aParentFileMenu.Items.Add(separator);
            }
        }

        //has side-effect: removes not existing files from recent files
        private static bool checkFileExistsAndRemoveIfNot(string aFileName)
        {
            try
            {
                // The extension is derived again to find the list; any exception is swallowed, and
                // the file then counts as existing, so the action still runs.
                if (!File.Exists(aFileName))
                {
                    var extension = getFileExtensionWithoutPoint(aFileName);
                    recentFileDict[extension].Remove(aFileName);
                    saveRecentFiles(extension);
                    return false;
                }
            }
            catch
            {
            }
            return true;
        }

        private static string getFileExtensionWithoutPoint(string aFileName)
        {
            // Path.GetExtension keeps the dot, e.g. "C:\a\b.txt" gives ".txt", which becomes
            // "txt".
            var result = Path.GetExtension(aFileName);
            if (result.StartsWith("."))
            {
                result = result.Substring(1);
            }
            return result;
        }

        #endregion Methods
    }
}
