using System;
using System.IO;

namespace ElvoTra.Base.Persistence
{
  /// <summary>
  /// Backups sit in a "Backup" subfolder next to each file. The name is prefixed with a fixed-width
  /// timestamp and a space.
  /// </summary>
  public class ElvoTraDirectoriesBackupRestore
  {
    public static readonly string BackupSubDirectory = "Backup\\";

    /// <summary>
    /// The length of this format (19 characters) is what restore and date extraction rely on to cut
    /// the prefix off.
    /// </summary>
    public static string GetDateAndTimeStringForBackup() => DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");

    /// <summary>
    /// Copies up to Multiple Files to Path\BackupSubDirectory\ and adds a Time and Date tag to the filename.
    /// </summary>
    /// <param name="aFileNamesToBackup">Filenames which may belong to different paths.</param>
    public static bool CreateFileBackup(params string[] aFileNamesToBackup)
    {
      // The timestamp is taken once, so all files from one call share the same tag.
      var dateString = GetDateAndTimeStringForBackup();

      var successfullyCopiedAtLeastOneFile = false;
      foreach (var aFileNameToBackup in aFileNamesToBackup)
        if (File.Exists(aFileNameToBackup)) // Ignore if file does not exist.
        {
          // Each file is backed up beside its own folder, so the inputs may come from different
          // directories.
          var targetPath = FileHelper.GetDirectoryNameOrThrow(aFileNameToBackup) + "\\" + BackupSubDirectory;
          Directory.CreateDirectory(targetPath);
          var targetFileName = targetPath + dateString + " " + Path.GetFileName(aFileNameToBackup);
          // A second backup within the same second overwrites the first.
          File.Copy(aFileNameToBackup, targetFileName, true);
          successfullyCopiedAtLeastOneFile = true;
        }

      // Returns false when no file existed, including when the list is empty.
      return successfullyCopiedAtLeastOneFile;
    }

    /// <summary>
    /// Extracts Date and Time from Backup File Name
    /// </summary>
    /// <param name="aBackupFileName">Filename which may belong to different paths.</param>
    public static string GetBackupDateFromFileName(string aBackupFileName)
    {
      // A name shorter than 19 characters throws here.
      int dateStringLength = GetDateAndTimeStringForBackup().Length;
      string fileName = Path.GetFileName(aBackupFileName);
      return fileName.Substring(0, dateStringLength).Trim();
    }

    /// <summary>
    /// Copies Files from BackupSubDirectory to to Path\ and removes the Time and Date tag from the filename.
    /// </summary>
    /// <param name="aFileNamesToRestore">Filenames which may belong to different paths.</param>
    /// <returns>String with Result Information</returns>
    public static string RestoreFileBackup(params string[] aFileNamesToRestore)
    {
      var info = "";

      foreach (var aFileNameToRestore in aFileNamesToRestore)
      {
        if (!File.Exists(aFileNameToRestore))
          info += "File not found: \"" + aFileNameToRestore + "\"\n";
        else
        {
          // This adds a backslash so the last-directory check compares against "Backup\".
          var directory = FileHelper.EnsureFolderBackslashIfNotEmpty(FileHelper.GetDirectoryNameOrThrow(aFileNameToRestore));

          if (FileHelper.GetLastDirectoryNames(directory, 1) != BackupSubDirectory)
            info += "Is not in Backup Path: \"" + aFileNameToRestore + "\"\n";
          else
          {
            var fileName = Path.GetFileName(aFileNameToRestore);
            var dateStringLength = GetDateAndTimeStringForBackup().Length;
            // Strips the timestamp and the following space. Example: "2020-01-02 03-04-05 a.xml"
            // becomes "a.xml".
            var originalFileName = fileName.Substring(dateStringLength, fileName.Length - dateStringLength).Trim();
            // Removes "Backup\" to go back to the parent folder, and overwrites the live file
            // there.
            var originalFileNameAndPath = directory.Substring(0, directory.Length - BackupSubDirectory.Length) + originalFileName;
            File.Copy(aFileNameToRestore, originalFileNameAndPath, true);
            info += "Successfully restored: \"" + aFileNameToRestore + "\"\n";
          }
        }
      }
      // Files that fail are reported in the text and processing goes on; copy errors are still
      // thrown.
      return info;
    }
  }
}
