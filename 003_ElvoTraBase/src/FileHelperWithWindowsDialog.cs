/*
 * Copies, moves and deletes files through ShellFileOperation, after turning source paths and one
 * target folder into parallel source and target lists. Clipboard paste reuses the same path,
 * moving when the clipboard marks a cut.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ElvoTra.Base;

namespace ElvoTra.Base
{
    /// <summary>
    /// This class uses windows dialogs. This is done to show a progress when copying files and if needed, to make sure that
    /// the name or time stamp is preserved.
    /// </summary>
    public class FileHelperWithWindowsDialog
    {
        public static bool CopyFilesAndFolders(IEnumerable<string> aSourceFileOrFolderNames, string aTargetFolder, bool aMove)
        {
            return CopyFilesAndFolders(CreateCopyInfosForSingleTargetFolder(aSourceFileOrFolderNames, aTargetFolder), aMove);
        }


        /// <summary>
        /// Normalises the target folder once through FileHelper. For example, if that yields
        /// D:\out\, then C:\a\b.txt maps to D:\out\b.txt. A source with a blank file name, or one
        /// equal to the folder's own name, maps to the folder itself. ToList runs the mapping once.
        /// </summary>
        public static IEnumerable<FileCopyInfo> CreateCopyInfosForSingleTargetFolder(IEnumerable<string> aSourceFileOrFolderNames, string aTargetFolder)
        {
            aTargetFolder = FileHelper.EnsureFolderBackslashIfNotEmpty(aTargetFolder);
            return aSourceFileOrFolderNames.Select(aSourceFileOrFolderName =>
            {
                string fileName = System.IO.Path.GetFileName(aSourceFileOrFolderName);
                string folderName = System.IO.Path.GetFileName(aTargetFolder);
                if (!string.IsNullOrWhiteSpace(fileName) && fileName != folderName)
                {
                    return new FileCopyInfo(aSourceFileOrFolderName, aTargetFolder + fileName);
                }
                else
                {
                    return new FileCopyInfo(aSourceFileOrFolderName, aTargetFolder);
                }
            }).ToList();
        }

        /// <summary>
        /// Sources and targets form two arrays that are paired by index. Trailing folder separators
        /// are removed from both. The result is whatever DoOperation returns.
        /// </summary>
        public static bool CopyFilesAndFolders(IEnumerable<FileCopyInfo> aCopyInfos, bool aMove)
        {
            ShellFileOperation copyOp = new ShellFileOperation();
            if (aMove)
                copyOp.Operation = ShellFileOperation.FileOperations.FO_MOVE;
            else
                copyOp.Operation = ShellFileOperation.FileOperations.FO_COPY;
            copyOp.SourceFiles = aCopyInfos.Select(x => FileHelper.EnsureNoFolderBackslashIfNotEmpty(x.SourceFileName)).ToArray();
            copyOp.DestFiles = aCopyInfos.Select(x => FileHelper.EnsureNoFolderBackslashIfNotEmpty(x.TargetFileName)).ToArray();
            return copyOp.DoOperation();
        }

        public static void DeleteFileOrFolder(string aFileOrFolderName)
        {
            try
            {
                ShellFileOperation copyOp = new ShellFileOperation();
                copyOp.Operation = ShellFileOperation.FileOperations.FO_DELETE;
                copyOp.SourceFiles = new string[] { aFileOrFolderName };
                copyOp.DoOperation();
            }
            catch (System.OperationCanceledException)
            {

            }
        }

        public static void PasteFilesOrFoldersFromClipboard(string aTargetFolder)
        {
            var pasteData = ClipboardHelper.GetPasteFileInfoFromClipboardOrNull();
            // Does nothing when the clipboard holds no file information. Any mode other than Move
            // is treated as a copy.
            if (pasteData != null)
            {
                CopyFilesAndFolders(pasteData.FileNames, aTargetFolder, pasteData.Mode == ClipboardHelper.PasteFileInfo.PasteMode.Move);               
            }
        }

        /// <summary>
        /// An immutable source and target pair for one copy or move entry.
        /// </summary>
        public class FileCopyInfo
        {
            public FileCopyInfo(string aSourceFileName, string aTargetFileName)
            {
                SourceFileName = aSourceFileName;
                TargetFileName = aTargetFileName;
            }

            public string SourceFileName { get; }
            public string TargetFileName { get; }
        }
    }
}
