/*
 * Holds the export manager's per-user settings as a lazily created single instance persisted to an
 * XML file. The first read of Instance loads the file or creates a fresh object; SaveInstance
 * writes it back.
 */
using ElvoTra.Base.Persistence;
using ElvoTra.Base.UI.GraphViewer;

namespace ElvoTra.ExportManagerApp
{
    [ElvoTraSave("BB1165E8-C3F8-484E-98D8-9FF450AA196B")]
    class UserSettingsConfig
    {
        private static readonly string configFileName = ElvoTraDirectories.Instance.ExportManagerUserSettingsFile;

        static UserSettingsConfig instance = null;
        public static UserSettingsConfig Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<UserSettingsConfig>(configFileName);
                }

                return instance;
            }
        }

        /// <summary>
        /// Does nothing if Instance was never read, so an untouched configuration is never written.
        /// </summary>
        public static void SaveInstance()
        {
            if (instance != null)
            {
                PersistenceXMLSaver.SaveConfigToXMLFile(configFileName, instance);
            }
        }

        /// <summary>
        /// A freshly created configuration starts with the legend shown.
        /// </summary>
        [ElvoTraSave("44D4FD3F-8993-48BA-9AC6-80967FC44093")]
        public ExportGraphOptions ExportGraphOptions = new ExportGraphOptions { ShowLegend = true};
    }
}
