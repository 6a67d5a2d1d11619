using System.Diagnostics;
using System.IO;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Installs database files that come from elsewhere: an existing custom database is copied into
    /// the custom databases folder, an ST Japan access file (.stx) into the ST Japan folder.
    /// </summary>
    public static class DatabaseInstallation
    {
        public static void InstallExistingDatabase(DatabaseConfiguratorVM aConfigurationVM)
        {
            var fileName = OpenFileDialog.ShowAndGetFileNameOrNull("Select Database to install", "ElvoTra Databases|*.h5");
            if (fileName != null)
                InstallExistingDatabase(aConfigurationVM, fileName);
        }

        /// <summary>
        /// Returns the installed file, or null when a database of that name is already installed.
        /// </summary>
        public static string InstallExistingDatabase(DatabaseConfiguratorVM aConfigurationVM, string aFileName)
        {
            if (!DatabaseNameHelper.IsH5File(aFileName))
            {
                DialogHelper.ShowError("\"" + aFileName + "\" is not an ElvoTra Database (*.h5).");
                return null;
            }

            var target = CustomDatabaseCreator.GetFileNameOrNullShowError(Path.GetFileNameWithoutExtension(aFileName));
            if (target == null)
                return null;

            File.Copy(aFileName, target);
            Logger.Log("Installed Database \"" + aFileName + "\" as \"" + target + "\"", LogLevel.Info);
            aConfigurationVM?.CheckDatabaseFolderAndCreateDatabaseConfigurations();
            return target;
        }

        /// <summary>
        /// For use outside the manager dialog: the databases are unloaded while the file is copied
        /// and loaded again afterwards.
        /// </summary>
        public static void InstallExistingDatabaseWithUnload(DatabaseManager aDatabaseManager)
        {
            aDatabaseManager.UnloadAllDatabases();
            InstallExistingDatabase(aDatabaseManager.ConfigurationVM);
            aDatabaseManager.ApplyLoadedConfiguration();
        }

        public static void InstallSTJapanAccessFile(DatabaseManager aDatabaseManager)
        {
            var fileName = OpenFileDialog.ShowAndGetFileNameOrNull("Select ST Japan Access File", "ST Japan Access Files|*.stx");
            if (fileName == null)
                return;

            var folder = ElvoTraDirectories.Instance.TrueMatch.STJapanDatabasePath;
            Directory.CreateDirectory(folder);
            aDatabaseManager.UnloadAllDatabases();
            File.Copy(fileName, folder + Path.GetFileName(fileName), true);
            Logger.Log("Installed ST Japan Access File \"" + fileName + "\"", LogLevel.Info);
            aDatabaseManager.ApplyLoadedConfiguration();
        }

        public static void BrowseSTJapanAccessFileFolder()
        {
            var folder = ElvoTraDirectories.Instance.TrueMatch.STJapanDatabasePath;
            Directory.CreateDirectory(folder);
            Process.Start("explorer.exe", "\"" + folder + "\"");
        }
    }

    /// <summary>
    /// Backs up the custom databases and the database configuration beside themselves (in the
    /// Backup folder, named by date and time) and restores chosen backup files.
    /// </summary>
    public static class Backup
    {
        public static bool CreateBackup(DatabaseManager aDatabaseManager)
        {
            var directories = ElvoTraDirectories.Instance.TrueMatch;
            var files = Directory.Exists(directories.CustomDatabasesPath) ? Directory.GetFiles(directories.CustomDatabasesPath, "*.h5") : new string[0];

            // The files are closed while they are copied.
            aDatabaseManager.UnloadAllDatabases();
            bool result;
            try
            {
                result = ElvoTraDirectoriesBackupRestore.CreateFileBackup(files);
            }
            finally
            {
                aDatabaseManager.ApplyLoadedConfiguration();
            }

            if (result)
                DialogHelper.ShowInformation("Backup of " + files.Length + " Database(s) created in\n" + directories.CustomDatabasesPath + ElvoTraDirectoriesBackupRestore.BackupSubDirectory);
            else
                DialogHelper.ShowWarning("There is no Custom Database to back up.");
            return result;
        }

        public static void RestoreBackup(DatabaseManager aDatabaseManager)
        {
            var backupFolder = ElvoTraDirectories.Instance.TrueMatch.CustomDatabasesPath + ElvoTraDirectoriesBackupRestore.BackupSubDirectory;
            var files = OpenFileDialog.ShowAndGetMultipleFileNameOrNull("Select Database Backups to restore", "ElvoTra Databases|*.h5", backupFolder);
            if (files != null)
                RestoreBackup(aDatabaseManager, files);
        }

        /// <summary>
        /// Overwrites the databases with the given backup files, after the user confirmed.
        /// </summary>
        public static void RestoreBackup(DatabaseManager aDatabaseManager, string[] aBackupFiles)
        {
            if (DialogHelper.ShowOKCancel("The restored Databases replace the current ones of the same name. Continue?").IsNoOrCancel())
                return;

            aDatabaseManager.UnloadAllDatabases();
            var info = "";
            try
            {
                // A backup is named "<date and time> <database file name>"; it goes back into the
                // custom databases folder under the database file name.
                var dateLength = ElvoTraDirectoriesBackupRestore.GetDateAndTimeStringForBackup().Length;
                foreach (var backupFile in aBackupFiles)
                {
                    var target = ElvoTraDirectories.Instance.TrueMatch.CustomDatabasesPath + Path.GetFileName(backupFile).Substring(dateLength).Trim();
                    File.Copy(backupFile, target, true);
                    info += "Successfully restored: \"" + target + "\"\n";
                }
            }
            finally
            {
                aDatabaseManager.ApplyLoadedConfiguration();
            }
            Logger.Log(info, LogLevel.Info);
            DialogHelper.ShowInformation(info);
        }
    }
}
