/*
 * Wraps the file-open, file-save and folder-browse dialogs and adds a custom list dialog for
 * picking files from given directories. The open and save wrappers share one pattern: they
 * configure the dialog, show it under an owner window, and retry once from the system drive root
 * if showing throws. The folder dialog is a Windows Forms dialog, so a WPF window is adapted into
 * a Win32 owner handle for it. The list selector fills a FileSelectorVM per directory in a
 * progress task, binds each to a FileSelectorView, and joins directory and selected name on OK.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base
{
    /// <summary>
    /// The class name hides Microsoft.Win32.OpenFileDialog inside this namespace, so the real
    /// dialog must be named in full.
    /// </summary>
    public static class OpenFileDialog
    {
        public static string[] ShowAndGetMultipleFileNameOrNull(string aTitle = null, string aFilter = null, string aInitialDirectory = null)
        {
            return show(aTitle, aFilter, aInitialDirectory, true);
        }

        public static string ShowAndGetFileNameOrNull(string aTitle = null, string aFilter = null, string aInitialDirectory = null)
        {
            // Multiselect is off here, so the first entry of FileNames is the chosen file; null
            // from show (cancel) passes through unchanged.
            var result = show(aTitle, aFilter, aInitialDirectory, false);
            return result?.First();
        }

        private static string[] show(string aTitle, string aFilter, string aInitialDirectory, bool aMultiSelect)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = aTitle;
            openFileDialog.InitialDirectory = aInitialDirectory;
            openFileDialog.Filter = aFilter;
            openFileDialog.Multiselect = aMultiSelect;
            var windowOwner = WindowHelper.GetOwnerForSaveLoadFileDialog(null);
            bool? result;
            // If ShowDialog throws, for example because of the given InitialDirectory, the dialog
            // is shown a second time starting at the system drive root; a second failure
            // propagates.
            try
            {
                result = openFileDialog.ShowDialog(windowOwner);
            }
            catch
            {
                openFileDialog.InitialDirectory = DirectoryHelper.SystemDriveRootPath;
                result = openFileDialog.ShowDialog(windowOwner);
            }
            // ShowDialog returns a nullable bool; only true counts as acceptance, and both false
            // and null give null.
            if (result != null && (bool)result)
            {
                return openFileDialog.FileNames;
            }
            return null;
        }
    }

    public class OpenFolderDialog
    {
        public static string ShowAndGetFolderName(string aDescription, string aSelectedPathOrNull = null, Window aOwnerOrNull = null)
        {
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            // A path that is not blank and exists gets Desktop as root, so it can be preselected;
            // otherwise browsing starts at My Computer.
            if (!string.IsNullOrWhiteSpace(aSelectedPathOrNull) && Directory.Exists(aSelectedPathOrNull))
            {
                folderBrowserDialog.RootFolder = Environment.SpecialFolder.Desktop;
            }
            else
            {
                folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
            }
            folderBrowserDialog.SelectedPath = aSelectedPathOrNull;
            folderBrowserDialog.Description = aDescription;
            // Without an explicit owner the application's main window is used; if there is none
            // either, the dialog is shown unowned.
            aOwnerOrNull = aOwnerOrNull ?? System.Windows.Application.Current?.MainWindow;
            System.Windows.Forms.DialogResult result;
            if (aOwnerOrNull != null)
            {
                var wrapper = new MyWindowInteropHelper(aOwnerOrNull);
                result = folderBrowserDialog.ShowDialog(wrapper);
            }
            else
            {
                result = folderBrowserDialog.ShowDialog();
            }

            string folderOrNull = null;
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                folderOrNull = folderBrowserDialog.SelectedPath;
                // The chosen path is passed through EnsureFolderBackslashIfNotEmptyNullable before
                // it is returned; on cancel the result stays null.
                folderOrNull = FileHelper.EnsureFolderBackslashIfNotEmptyNullable(folderOrNull);
            }
            folderBrowserDialog.Dispose();
            return folderOrNull;
        }
    }
    /// <summary>
    /// Adapts a WPF Window to the Windows Forms IWin32Window interface by reading its native handle
    /// once, at construction.
    /// </summary>
    class MyWindowInteropHelper : System.Windows.Forms.IWin32Window
    {
        public MyWindowInteropHelper(Window aWindow)
        {
            Handle = new System.Windows.Interop.WindowInteropHelper(aWindow).Handle;
        }

        public IntPtr Handle { get; }
    }

    public static class SaveFileDialog
    {
        /// <summary>
        /// When set, ShowAndGetFileNameOrNull returns this name instead of showing a dialog.
        /// </summary>
        private static string unitTestFileNameOrNull = null;

        public static void HandleUnitTest(string aFileName, Action aAction)
        {
            unitTestFileNameOrNull = aFileName;
            try
            {
                aAction();
            }
            finally
            {
                unitTestFileNameOrNull = null;
            }
        }

        public static string ShowAndGetFileNameOrNull(string aTitle = null, string aFilter = null, string aInitialDirectory = null, string aInitialFileName = null, Window aOwner = null)
        {
            if (unitTestFileNameOrNull != null)
            {
                return unitTestFileNameOrNull;
            }
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Title = aTitle;
            saveFileDialog.InitialDirectory = aInitialDirectory;
            saveFileDialog.FileName = aInitialFileName;
            saveFileDialog.Filter = aFilter;
            var windowOwner = WindowHelper.GetOwnerForSaveLoadFileDialog(aOwner);
            bool? result;
            try
            {
                result = saveFileDialog.ShowDialog(windowOwner);
            }
            catch
            {
                saveFileDialog.InitialDirectory = DirectoryHelper.SystemDriveRootPath;
                result = saveFileDialog.ShowDialog(windowOwner);
            }

            if (result != null && (bool)result)
            {
                return saveFileDialog.FileName;
            }
            return null;
        }
    }

    public class FileSelector
    {
        public static string SelectFileNameShowDialog(string aPathName, string aFilter = null)
        {
            var buttonSaveFile = new FileSelectorVM();
            loadFilesFromDirectoryInThreadModalAndAssignToVM(buttonSaveFile, aPathName, aFilter);

            if (DialogHelper.ShowDialog(new FileSelectorView { DataContext = buttonSaveFile }, "Select Files", ElvoTraDialogResults.OKCancel, 500, 500).IsYesOrOK() && !string.IsNullOrWhiteSpace(buttonSaveFile.SelectedFileName))
            {
                // The directory and the file name are joined by plain concatenation, so aPathName
                // needs a trailing separator: "C:\data\" plus "a.txt" gives "C:\data\a.txt", while
                // "C:\data" would give "C:\dataa.txt".
                return buttonSaveFile.DirectoryName + buttonSaveFile.SelectedFileName;
            }
            return null;
        }
        /// <summary>
        /// Lists only the files directly in aDirectoryName, keeps just their names, and optionally
        /// keeps only names containing aFilter, matched through ContainsIgnoreCase.
        /// </summary>
        static void loadFilesFromDirectoryInThreadModalAndAssignToVM(FileSelectorVM aVM, string aDirectoryName, string aFilter = null)
        {
            // DirectoryName is set before listing, so it holds the caller's path even if the list
            // ends up empty.
            aVM.DirectoryName = aDirectoryName;
            ProgressHelper.ShowRunTask("Listing Files ...", aProgress =>
            {
                aVM.FileNames = FileLister.GetAllFileNames(aDirectoryName, FileLister.FileListMode.OnlyRootPath, aProgress.DetailText, default, false).Select(aFullFile => Path.GetFileName(aFullFile)).ToList();
                // A filter that is null, empty or only whitespace leaves the list unfiltered.
                if (aFilter != null && !string.IsNullOrWhiteSpace(aFilter))
                {
                    aVM.FileNames = aVM.FileNames.Where(aFile => aFile.ContainsIgnoreCase(aFilter)).ToList();
                }
            });
            // The list is reversed in place.
            aVM.FileNames.Reverse();
            // Reversing in place keeps the same list reference, and the FileNames setter only
            // notifies when the reference changes, so a new copy is assigned so that bound views
            // refresh.
            aVM.FileNames = aVM.FileNames.ToList();
            // The first name after reversal is preselected; an empty list leaves no selection,
            // which the callers treat as nothing chosen.
            aVM.SelectedFileName = aVM.FileNames.FirstOrNull();
            // The caption shows the last two directory names of the path.
            aVM.Caption = FileHelper.GetLastDirectoryNames(aDirectoryName, 2);
        }

        public static List<string> SelectMultipleFileNamesShowDialog(List<string> aPathNames, List<string> aFilters)
        {
            var fileNames = new List<string>();
            var scrollViewer = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            var stack = new StackPanel();
            scrollViewer.Content = stack;
            var fileViewModels = new List<FileSelectorVM>();
            // aFilters, when not null, is indexed in parallel with aPathNames, so it must have at
            // least as many entries.
            for (int i = 0; i < aPathNames.Count; i++)
            {
                var pathName = aPathNames[i];
                string filter = null;
                if (aFilters != null)
                {
                    filter = aFilters[i];
                }
                var fileViewModel = new FileSelectorVM();
                fileViewModels.Add(fileViewModel);
                loadFilesFromDirectoryInThreadModalAndAssignToVM(fileViewModel, pathName, filter);

                var listViewer = new FileSelectorView();
                listViewer.Height = 150;
                listViewer.DataContext = fileViewModel;
                // Each directory gets its own 150-high list in a vertically scrolling stack, in
                // the order of aPathNames.
                stack.AddChildElvoTra(listViewer);
            }

            // Cancel returns an empty list, not null; on OK, directories with no selection are
            // skipped, so the result can be shorter than aPathNames and positions need not match.
            if (DialogHelper.ShowDialog(scrollViewer, "Select Files", ElvoTraDialogResults.OKCancel, 800, 800).IsYesOrOK())
            {
                foreach (var fileViewModel in fileViewModels)
                {
                    if (!string.IsNullOrWhiteSpace(fileViewModel.SelectedFileName))
                    {
                        fileNames.Add(fileViewModel.DirectoryName + fileViewModel.SelectedFileName);
                    }
                }
            }
            return fileNames;
        }
    }

    /// <summary>
    /// View model for one directory's file list; each setter raises PropChanged only when the value
    /// actually changes.
    /// </summary>
    public class FileSelectorVM : VMBase
    {
        #region private fields

        private string directoryName;

        private List<string> fileNames = new List<string>();

        private string selectedFileName;

        private string caption;

        #endregion

        #region Properties

        public string DirectoryName
        {
            get
            {
                return directoryName;
            }
            set
            {
                if (directoryName != value)
                {
                    directoryName = value;
                    PropChanged(nameof(DirectoryName));
                }
            }
        }

        public List<string> FileNames
        {
            get
            {
                return fileNames;
            }
            set
            {
                // This is a reference comparison, so changing the existing list's contents raises
                // no notification; a new list has to be assigned.
                if (fileNames != value)
                {
                    fileNames = value;
                    PropChanged(nameof(FileNames));
                }
            }
        }

        public string SelectedFileName
        {
            get
            {
                return selectedFileName;
            }
            set
            {
                if (selectedFileName != value)
                {
                    selectedFileName = value;
                    PropChanged(nameof(SelectedFileName));
                }
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                if (caption != value)
                {
                    caption = value;
                    PropChanged(nameof(Caption));
                }
            }
        }

        #endregion
    }
}
