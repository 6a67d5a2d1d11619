using System;
using System.Collections.Generic;
using System.IO;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// One configured database file. Load opens it through the container for its type; a file
    /// that fails to open leaves Database null and its error in the VM.
    /// </summary>
    public class DatabaseInstance
    {
        public DatabaseInstance(string aFileNameWithPath)
        {
            FileNameWithPath = aFileNameWithPath;
            DatabaseName = DatabaseNameHelper.FileNameToDatabaseDisplayName(aFileNameWithPath);
            DatabaseType = DatabaseNameHelper.FileNameToDatabaseType(aFileNameWithPath);
            // Custom databases are the HDF5 files in the custom folder; only they are opened for
            // writing.
            IsCustomDatabase = DatabaseType == DatabaseType.HF5 && isInFolder(aFileNameWithPath, ElvoTraDirectories.Instance.TrueMatch.CustomDatabasesPath);
            Cache = new DatabaseInstanceCache(this);
            VM = new DatabaseInstanceVM(this, DatabaseName);
        }

        /// <summary>
        /// Design-time instance that is never loaded.
        /// </summary>
        public DatabaseInstance(string aFileNameWithPath, List<SampleCategoryWithCount> aCategories, Guid aDatabaseID) : this(aFileNameWithPath)
        {
            Categories = aCategories;
        }

        public string FileNameWithPath { get; }
        public string DatabaseName { get; }
        public DatabaseType DatabaseType { get; }
        public bool IsCustomDatabase { get; }
        public DatabaseInstanceVM VM { get; }
        public DatabaseInstanceCache Cache { get; }

        /// <summary>
        /// Null while not loaded.
        /// </summary>
        public IRamanDatabase Database { get; private set; }

        public ICollection<SampleCategoryWithCount> Categories { get; private set; } = new List<SampleCategoryWithCount>();

        public bool IsModifiable => Database?.IsModifiable ?? false;

        public Guid? GetDatabaseIDIfLoadedOrNull() => Database?.DatabaseInfo.DatabaseID;

        public void Load()
        {
            if (Database != null)
                return;

            IDatabaseFile file = null;
            try
            {
                file = ContainerProvider.CreateDatabaseFile(DatabaseType);
                file.OpenDatabaseFile(Path.GetFullPath(FileNameWithPath), IsCustomDatabase);
                Database = (IRamanDatabase)file;
                Categories = Database.GetSampleCategoriesAndCount();
                VM.LoadErrorString = null;
            }
            catch (Exception ex)
            {
                Logger.Log("Loading database \"" + FileNameWithPath + "\" failed: " + ex.Message, LogLevel.Error);
                file?.Dispose();
                Database = null;
                VM.LoadErrorString = ex.Message;
            }
        }

        public void Unload()
        {
            (Database as IDisposable)?.Dispose();
            Database = null;
            Cache.Reset();
        }

        /// <summary>
        /// Refreshes the category counts after samples were added or removed.
        /// </summary>
        public void UpdateCategories()
        {
            if (Database != null)
                Categories = Database.GetSampleCategoriesAndCount();
        }

        public override string ToString() => DatabaseName;

        private static bool isInFolder(string aFile, string aFolder)
        {
            var folder = Path.GetFullPath(aFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(Path.GetDirectoryName(Path.GetFullPath(aFile)), folder, StringComparison.OrdinalIgnoreCase);
        }
    }
}
