/*
 * Copies the Export Manager user settings file from an ElvoTra Suite 6.1 user folder into the
 * current settings location. It does this by handing one single-file target to
 * VersionUpdaterHelper.RunUpgradeProcess, together with an IsUpgraded.txt path and the two prompt
 * texts. CheckAndDoUpgrade only delegates to the private method.
 */
using System.Collections.Generic;

namespace ElvoTra.Base.Persistence.VersionUpdater
{
    public static class ElvoTraExportManagerUpdater
    {
        public static void CheckAndDoUpgrade()
        {
            doUserSpecificUpgrade();
        }

        private static void doUserSpecificUpgrade()
        {
            // Joined with "6.1" and aOldWEMFolder this gives "...ElvoTra Suite 6.1\ElvoTra
            // ExportManager\".
            var aOldRootPath = ElvoTraDirectories.ElvoTraUserPath + "ElvoTra Suite ";
            var aOldWEMFolder = @"\ElvoTra ExportManager\";
            var aTargetConfig = new UpdaterTargetSingleFile("Export Manager Settings", ElvoTraDirectories.Instance.ExportManagerUserSettingsFile,
                new UpdaterSourceBase[]
                {
                    new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", aOldRootPath + "6.1" + aOldWEMFolder),
                });

            var aIsUpgradedFile = ElvoTraDirectories.Instance.ExportManagerUserSettingsPath + "IsUpgraded.txt";
            VersionUpdaterHelper.RunUpgradeProcess(new List<UpdaterTargetBase>() { aTargetConfig }, aIsUpgradedFile, "The following user specific settings were found in older software versions:", "Do you want to copy the selected settings ?");
        }
    }
}
