using System;
using System.IO;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Creates an empty custom (HDF5) database in the custom databases folder; the file name is
    /// the database name.
    /// </summary>
    public static class CustomDatabaseCreator
    {
        /// <summary>
        /// An empty name is asked from the user. Returns the new file, or null when the user
        /// cancelled or the name can't be used.
        /// </summary>
        public static string CreateNewDatabase(string aDatabaseNameOrEmpty)
        {
            var name = string.IsNullOrWhiteSpace(aDatabaseNameOrEmpty)
                ? GetUserOptions.GetStringFromUserReaskIfEmpty("Please enter a name for the new Database:", "Database Name")
                : aDatabaseNameOrEmpty;
            if (name == null)
                return null;

            var fileName = GetFileNameOrNullShowError(name);
            if (fileName == null)
                return null;

            using (var file = ContainerProvider.CreateDatabaseFile(DatabaseType.HF5))
            {
                file.CreateDatabaseFile(Path.GetFullPath(fileName), Guid.NewGuid(), name.Trim());
            }
            Logger.Log("Created Database \"" + fileName + "\"", LogLevel.Info);
            return fileName;
        }

        /// <summary>
        /// The file for a custom database of that name, or null (with an error shown) when the
        /// name holds characters a file name can't or the database already exists.
        /// </summary>
        internal static string GetFileNameOrNullShowError(string aDatabaseName)
        {
            var name = aDatabaseName.Trim();
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.IndexOfAny(new[] { '\\', '/', ':' }) >= 0)
            {
                DialogHelper.ShowError("\"" + aDatabaseName + "\" is not a valid Database Name.");
                return null;
            }

            var folder = ElvoTraDirectories.Instance.TrueMatch.CustomDatabasesPath;
            Directory.CreateDirectory(folder);
            var fileName = folder + name + ".h5";
            if (File.Exists(fileName))
            {
                DialogHelper.ShowError("A Database with the name \"" + name + "\" already exists.");
                return null;
            }
            return fileName;
        }
    }

    /// <summary>
    /// Renames the file of a custom database; the database keeps its ID.
    /// </summary>
    public static class CustomDatabaseRenamer
    {
        public static void RenameDatabase(DatabaseInstanceVM aDatabaseVM, DatabaseManager aDatabaseManager)
        {
            if (aDatabaseVM == null || !aDatabaseVM.IsCustomDatabase)
                return;
            var newName = GetUserOptions.GetStringFromUserReaskIfEmpty("Please enter the new name of the Database:", "Database Name", aDatabaseVM.DatabaseName);
            if (newName != null)
                RenameDatabase(aDatabaseVM, aDatabaseManager, newName);
        }

        public static bool RenameDatabase(DatabaseInstanceVM aDatabaseVM, DatabaseManager aDatabaseManager, string aNewName)
        {
            var newFileName = CustomDatabaseCreator.GetFileNameOrNullShowError(aNewName);
            if (newFileName == null)
                return false;

            var instance = aDatabaseVM.Database;
            instance.Unload();
            File.Move(instance.FileNameWithPath, newFileName);
            Logger.Log("Renamed Database \"" + instance.FileNameWithPath + "\" to \"" + newFileName + "\"", LogLevel.Info);
            aDatabaseManager.ConfigurationVM.CheckDatabaseFolderAndCreateDatabaseConfigurations();
            return true;
        }
    }

    /// <summary>
    /// Deletes the file of a custom database after the user confirmed.
    /// </summary>
    public static class CustomDatabaseRemover
    {
        public static bool RemoveDatabase(DatabaseInstanceVM aDatabaseVM, DatabaseManager aDatabaseManager)
        {
            if (aDatabaseVM == null || !aDatabaseVM.IsCustomDatabase)
                return false;
            if (DialogHelper.ShowYesNo("Really delete the Database \"" + aDatabaseVM.DatabaseName + "\" and all its samples?", "ElvoTra Question", ElvoTraDialogIcon.QuestionMark).IsNoOrCancel())
                return false;

            var instance = aDatabaseVM.Database;
            instance.Unload();
            File.Delete(instance.FileNameWithPath);
            Logger.Log("Deleted Database \"" + instance.FileNameWithPath + "\"", LogLevel.Info);
            aDatabaseManager.ConfigurationVM.CheckDatabaseFolderAndCreateDatabaseConfigurations();
            return true;
        }
    }
}
