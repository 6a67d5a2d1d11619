using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// The list of configured databases: every .h5 file in the custom databases folder, the demo
    /// databases and the ST Japan libraries as far as the configuration shows them.
    /// </summary>
    public class DatabaseConfiguratorVM : VMBase
    {
        private readonly DatabaseManagerConfiguration configuration;
        private List<DatabaseInstance> databases = new List<DatabaseInstance>();
        private List<DatabaseInstanceVM> databaseVMs = new List<DatabaseInstanceVM>();

        public DatabaseConfiguratorVM(DatabaseManagerConfiguration aConfiguration)
        {
            configuration = aConfiguration;
        }

        public IEnumerable<DatabaseInstance> Databases => databases;

        public IEnumerable<DatabaseInstance> LoadedDatabases => databases.Where(x => x.Database != null);

        public List<DatabaseInstanceVM> DatabaseVMs
        {
            get => databaseVMs;
            private set { databaseVMs = value; PropChanged(); }
        }

        public DatabaseInstance GetDatabaseByIDOrNull(Guid aDatabaseID)
        {
            return databases.FirstOrDefault(x => x.Database != null && x.Database.DatabaseInfo.DatabaseID == aDatabaseID);
        }

        /// <summary>
        /// Rescans the folders: instances of files that are still there are kept with their state,
        /// new files get a new instance, and instances of vanished files are unloaded and dropped.
        /// </summary>
        public void CheckDatabaseFolderAndCreateDatabaseConfigurations()
        {
            var directories = ElvoTraDirectories.Instance.TrueMatch;
            var files = getFiles(directories.CustomDatabasesPath, "*.h5");
            if (configuration.ShowElvoTraDemo)
                files.AddRange(getFiles(directories.ElvoTraDemoDatabasesPath, "*.h5"));
            if (configuration.ShowSTJapan)
                files.AddRange(getFiles(directories.STJapanDatabasePath, "*.main"));

            var newList = files.Select(file => databases.FirstOrDefault(x => x.FileNameWithPath.EqualsIgnoreCase(file)) ?? new DatabaseInstance(file)).ToList();
            databases.Except(newList).ToList().ForEach(x => x.Unload());
            databases = newList;
            UpdateDatabaseVMs();
        }

        public void UpdateDatabaseVMs()
        {
            DatabaseVMs = databases.Select(x => x.VM).ToList();
        }

        private static List<string> getFiles(string aFolder, string aPattern)
        {
            if (!Directory.Exists(aFolder))
                return new List<string>();
            return Directory.GetFiles(aFolder, aPattern).OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
