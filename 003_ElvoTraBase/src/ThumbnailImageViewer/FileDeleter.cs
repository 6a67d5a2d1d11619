/*
 * Deletes an entry's image file from disk after a confirmation dialog, then offers to remove its
 * folder if no files are left. The bool result tells the caller whether to drop the entry from its
 * list. It is true when the file was deleted or was already missing, and false for ZIP entries, a
 * declined confirmation or a failed delete.
 */
using System;
using System.Linq;

namespace ElvoTra.Base.ThumbnailImageViewer
{
    public static class FileDeleter
    {
        public static bool DeleteImageFromDisk(FileEntryVM aEntryToDelete)
        {
            var fileToDeleteOrNull = aEntryToDelete.FileName;
            if (fileToDeleteOrNull == null)
            {
                // Entries without a file name live inside a ZIP archive and can't be removed one
                // by one.
                DialogHelper.ShowError("Can't delete file from ZIP");
                return false;
            }
            var fileToDelete = fileToDeleteOrNull;
            if (!System.IO.File.Exists(fileToDelete))
            {
                DialogHelper.ShowInformation("Image File no longer exists.");
                // A file that is already gone counts as success, so the stale entry is still
                // dropped from the view.
                return true;
            }
            if (DialogHelper.ShowYesNo(
                    "Really delete this image permanently from disk?\n\n" +
                    "It's not possible to undo this action (no recycle bin!)",
                    defaultDialogResult: ElvoTraDialogResult.Yes, dialogIcon: ElvoTraDialogIcon.Warning).IsYesOrOK() == false)
            {
                return false;
            }
            try
            {
                System.IO.File.Delete(fileToDelete);
            }
            catch (Exception e)
            {
                DialogHelper.ShowError("Could not delete this image. See details for more infos.", "ElvoTra Error", e.ToString());
                return false;
            }
            // Reached only after a successful delete.
            askDeleteDirectoryIfEmpty(fileToDelete);
            return true;
        }

        private static void askDeleteDirectoryIfEmpty(string aFileName)
        {
            var directoryPath = FileHelper.GetDirectoryNameOrThrow(aFileName);
            var directoryName = FileHelper.GetLastDirectoryNames(directoryPath, 2);
            var directoryInfo = new System.IO.DirectoryInfo(directoryPath);

            // GetFiles counts only files directly in the folder, not subfolders. Directory.Delete
            // without the recursive flag fails on a folder that isn't empty, and that failure is
            // shown by the catch below.
            if (directoryInfo.GetFiles().Length == 0)
            {
                if (DialogHelper.ShowYesNo(
                    "The directory \"" + directoryName + "\" seems to be empty now.\n\n" +
                    "There might be hidden files or files you don't have access to.\n\n" +
                    "Do you want to delete the folder?").IsYesOrOK())
                {
                    try
                    {
                        System.IO.Directory.Delete(directoryPath);
                    }
                    catch (Exception e)
                    {
                        DialogHelper.ShowError("Could not delete directory. See details for more info.", "ElvoTra Error", e.ToString());
                    }
                }
            }
        }
    }
}
