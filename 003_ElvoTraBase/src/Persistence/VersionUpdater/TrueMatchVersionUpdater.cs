using System.Collections.Generic;

namespace ElvoTra.Base.Persistence.VersionUpdater
{
    /// <summary>
    /// Runs two independent upgrade passes for TrueMatch, first the per-user one and then the
    /// all-user one. Each pass builds its own target list and calls
    /// VersionUpdaterHelper.RunUpgradeProcess with its own IsUpgraded.txt path and its own prompt
    /// texts. Both passes build old source paths the same way: a root path plus the suite version
    /// plus a sub-folder, with sources listed newest first. Some targets accept a narrower range of
    /// versions than others.
    /// </summary>
    public static class TrueMatchVersionUpdater
    {
        /// <summary>
        /// The order gives two separate prompt runs, per-user settings first, because each call to
        /// RunUpgradeProcess gets its own list and prompts.
        /// </summary>
        public static void CheckAndDoUpgrade()
        {
            doUserSpecificUpgrade();
            doAllUserAndCustomDatabasesUpgrade();
        }

        private static void doUserSpecificUpgrade()
        {
            // For version 5.0 this becomes "...ElvoTra Suite 5.0\ElvoTra TrueMatch\" under the
            // user path.
            var aOldRootPath = ElvoTraDirectories.ElvoTraUserPath + "ElvoTra Suite ";
            var aOldTMFolder = @"\ElvoTra TrueMatch\";
            var aTargetConfig = new UpdaterTargetSingleFile("TrueMatch User Configuration", ElvoTraDirectories.Instance.TrueMatch.UserSettingsFile,
                new UpdaterSourceBase[]
                {
                    new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", aOldRootPath + "6.1" + aOldTMFolder),
                    new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", aOldRootPath + "6.0" + aOldTMFolder),
                    new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", aOldRootPath + "5.3" + aOldTMFolder),
                    new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", aOldRootPath + "5.2" + aOldTMFolder),
                    new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", aOldRootPath + "5.1" + aOldTMFolder),
                    new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", aOldRootPath + "5.0" + aOldTMFolder),
                });

            // This file lives in the per-user TrueMatch settings folder, separate from the
            // all-user one used below.
            var aIsUpgradedFile = ElvoTraDirectories.Instance.TrueMatch.UserSettingsPath + "IsUpgraded.txt";
            VersionUpdaterHelper.RunUpgradeProcess(new List<UpdaterTargetBase>() { aTargetConfig }, aIsUpgradedFile, "The following user specific settings were found in older software versions:", "Do you want to copy the selected settings ?");
        }

        private static void doAllUserAndCustomDatabasesUpgrade()
        {
            // Here the root is the program data path, so for 5.2 the ST Japan source is
            // "...ElvoTra Suite 5.2\Common Files\ElvoTraTrueMatchDatabases\InternalDatabases\ST
            // Japan\".
            var aOldRootPath = ElvoTraDirectories.ElvoTraProgramDataPath + "ElvoTra Suite ";
            var aOldAllUserConfigPath = @"\Configs\ElvoTra TrueMatch\";
            var aOldSTJapanDBFolder = @"\Common Files\ElvoTraTrueMatchDatabases\InternalDatabases\ST Japan\";
            var aOldCustomDBsFolder = @"\Common Files\ElvoTraTrueMatchDatabases\CustomDatabases\";

            var aTMDirs = ElvoTraDirectories.Instance.TrueMatch;

            // The list holds four targets. The TrueMatch configuration file comes from versions
            // 6.1 to 5.0. The ST Japan *.stx files come only from 5.2 to 5.0. The custom *.h5
            // databases come from 6.1 to 5.0. The ParticleScout configuration comes only from 6.1.
            // The two wildcard targets take their sources as separate arguments, not as an array.
            var aTargets = new List<UpdaterTargetBase>()
            {
                new UpdaterTargetSingleFile("TrueMatch Configuration", aTMDirs.DatabaseConfigurationFile,
                    new UpdaterSourceBase[]
                    {
                        new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", aOldRootPath + "6.1" + aOldAllUserConfigPath),
                        new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", aOldRootPath + "6.0" + aOldAllUserConfigPath),
                        new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", aOldRootPath + "5.3" + aOldAllUserConfigPath),
                        new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", aOldRootPath + "5.2" + aOldAllUserConfigPath),
                        new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", aOldRootPath + "5.1" + aOldAllUserConfigPath),
                        new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", aOldRootPath + "5.0" + aOldAllUserConfigPath),
                    }),
                new UpdaterTargetWildCardFiles("ST Japan Access Files", aTMDirs.STJapanDatabasePath, "*.stx",
                    new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", aOldRootPath + "5.2" + aOldSTJapanDBFolder),
                    new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", aOldRootPath + "5.1" + aOldSTJapanDBFolder),
                    new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", aOldRootPath + "5.0" + aOldSTJapanDBFolder)),
                new UpdaterTargetWildCardFiles("Custom Databases", aTMDirs.CustomDatabasesPath, "*.h5",
                    new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", aOldRootPath + "6.1" + aOldCustomDBsFolder),
                    new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", aOldRootPath + "6.0" + aOldCustomDBsFolder),
                    new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", aOldRootPath + "5.3" + aOldCustomDBsFolder),
                    new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", aOldRootPath + "5.2" + aOldCustomDBsFolder),
                    new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", aOldRootPath + "5.1" + aOldCustomDBsFolder),
                    new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", aOldRootPath + "5.0" + aOldCustomDBsFolder)),
                new UpdaterTargetSingleFile("ParticleScout Configuration", aTMDirs.ParticleScoutConfigurationFile,
                    new UpdaterSourceBase[]
                    {
                        new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", aOldRootPath + "6.1" + aOldAllUserConfigPath),
                    })
            };

            // This is placed under TrueMatchConfigRootPath, so it is a different file from the
            // per-user IsUpgraded.txt above.
            var aIsUpgradedFile = aTMDirs.TrueMatchConfigRootPath + "IsUpgraded.txt";
            VersionUpdaterHelper.RunUpgradeProcess(aTargets, aIsUpgradedFile, "The following settings and custom databases were found in older software versions:", "Do you want to copy the selected databases to your new application ?");
        }
    }
}
