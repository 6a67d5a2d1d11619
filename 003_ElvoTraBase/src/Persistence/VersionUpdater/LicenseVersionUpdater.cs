/*
 * Brings a license file over from older suite installs without asking the user. The first silent
 * run targets the current license file and looks in the 6.1 and 6.0 license folders. A second
 * silent run follows, but it only does anything when the current license file still does not exist
 * after the first run. That second run fills a separate old-license file from the 5.3 to 5.0
 * folders.
 */
using System.Collections.Generic;
using System.IO;

namespace ElvoTra.Base.Persistence.VersionUpdater
{
    public static class LicenseVersionUpdater
    {
        public static void CopyLicenseFilesFromOlderVersionsIfNecessary()
        {
            // The path is read once and passed on, so the fallback checks the same file that the
            // first run targeted.
            var aLicenseFile = ElvoTraDirectories.Instance.ElvoTraSuiteLicenseFile;
            var aTargets = new List<UpdaterTargetBase>()
            {
                new UpdaterTargetSingleFile("ElvoTra Suite License File", aLicenseFile,
                    new UpdaterSourceBase[]
                    {
                        new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", $@"{ElvoTraDirectories.ElvoTraProgramDataPath}ElvoTra Suite 6.1\Configs\Common Configs\License\"),
                        new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", $@"{ElvoTraDirectories.ElvoTraProgramDataPath}ElvoTra Suite 6.0\Configs\Common Configs\License\"),
                    })
            };

            var aLogFile = ElvoTraDirectories.Instance.ElvoTraSuiteLicensePath + "LicensesUpgraded.txt";

            // This must run before the fallback, because the fallback returns early once this step
            // has produced the license file.
            VersionUpdaterHelper.UpgradeSilent(aTargets, aLogFile, "Licenses");
            copyCPPLicenseFileIfNewNotExists(aLicenseFile);
        }

        /// <summary>
        /// Nothing is done here when the current license file exists, whether it was already
        /// present or was just copied by UpgradeSilent.
        /// </summary>
        private static void copyCPPLicenseFileIfNewNotExists(string aLicenseFile)
        {
            if (File.Exists(aLicenseFile))
            {
                return;
            }

            // Combined with a version and aOldLicenseFolder this gives, for example, "...ElvoTra
            // Suite 5.3\Configs\Common Configs\License\".
            var aOldRootPath = ElvoTraDirectories.ElvoTraProgramDataPath + "ElvoTra Suite ";
            var aOldLicenseFolder = @"\Configs\Common Configs\License\";
            // The target is ElvoTraSuiteOldLicenseWIPFile, not the current license file, and its
            // sources are listed newest first, from 5.3 to 5.0.
            var aOldTarget = new UpdaterTargetSingleFile("ElvoTra Suite License File (Old)", ElvoTraDirectories.Instance.ElvoTraSuiteOldLicenseWIPFile,
                new UpdaterSourceBase[]
                {
                    new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", aOldRootPath + "5.3" + aOldLicenseFolder),
                    new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", aOldRootPath + "5.2" + aOldLicenseFolder),
                    new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", aOldRootPath + "5.1" + aOldLicenseFolder),
                    new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", aOldRootPath + "5.0" + aOldLicenseFolder),
                });

            // This log name differs from LicensesUpgraded.txt, so each of the two silent runs is
            // given its own log file.
            var aLogFile = ElvoTraDirectories.Instance.ElvoTraSuiteLicensePath + "LicensesUpgradedOld.txt";
            VersionUpdaterHelper.UpgradeSilent(new List<UpdaterTargetBase>() { aOldTarget }, aLogFile, "Licenses Old");
        }
    }
}
