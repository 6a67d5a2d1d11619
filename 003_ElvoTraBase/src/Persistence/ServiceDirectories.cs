/*
 * Derives the Instrumentation Service paths from an ElvoTraDirectories and forwards
 * configuration-folder changes and copies to its Video and Spectroscopy sub-objects. OriginalPath
 * and ServiceFailureFile are fixed at construction. AdjustedPath, IsUpgradedFile and the two
 * config file paths stay empty until SetConfigurationFolderString runs, and CopyConfiguration
 * reads those paths. The sub-objects receive this instance in the constructor and are created
 * after OriginalPath is assigned.
 */
namespace ElvoTra.Base.Persistence
{
    public class ServiceDirectories
    {
        public ServiceDirectories(ElvoTraDirectories aElvoTraDirectories)
        {
            ElvoTraDirectories = aElvoTraDirectories;
            string subDir = @"Instrumentation Service\";
            OriginalPath = aElvoTraDirectories.ElvoTraSuiteConfigPath + subDir;

            // Built from the log folder, not the configuration folder, so it does not change with
            // SetConfigurationFolderString.
            ServiceFailureFile = aElvoTraDirectories.ServiceLogfilePath + @"LastServiceFailure.txt";

            Video = new VideoDirectories(this);
            Spectroscopy = new SpectroscopyDirectories(this);
        }

        public void SetConfigurationFolderString(string aConfigurationFolderStringOrNull)
        {
            // Video and Spectroscopy receive this normalized string below, so all three resolve
            // the same folder name.
            aConfigurationFolderStringOrNull = FileHelper.EnsureFolderBackslashIfNotEmptyNullable(aConfigurationFolderStringOrNull);
            AdjustedPath = OriginalPath + aConfigurationFolderStringOrNull;

            // IsUpgradedFile follows the selected folder but is not among the files
            // CopyConfiguration copies.
            IsUpgradedFile = AdjustedPath + "IsUpgraded.txt";
            ConfigControllerSubsystemsFile = AdjustedPath + "ControllerSubsystemsConfig.xml";
            PiezoScannerConfigFile = AdjustedPath + "PiezoScannerConfig.xml";

            Video.SetConfigurationFolderString(aConfigurationFolderStringOrNull);
            Spectroscopy.SetConfigurationFolderString(aConfigurationFolderStringOrNull);
        }

        public void CopyConfiguration(string aTargetConfigurationString)
        {
            aTargetConfigurationString = FileHelper.EnsureFolderBackslashIfNotEmpty(aTargetConfigurationString);
            // The target is relative to OriginalPath, so a copy creates a sibling of the active
            // configuration folder rather than a subfolder of it.
            string targetPath = OriginalPath + aTargetConfigurationString;
            System.IO.Directory.CreateDirectory(targetPath);

            // Each file is copied only if it exists and overwrites the target.
            if (System.IO.File.Exists(ConfigControllerSubsystemsFile))
                System.IO.File.Copy(ConfigControllerSubsystemsFile, targetPath + System.IO.Path.GetFileName(ConfigControllerSubsystemsFile), true);
            if (System.IO.File.Exists(PiezoScannerConfigFile))
                System.IO.File.Copy(PiezoScannerConfigFile, targetPath + System.IO.Path.GetFileName(PiezoScannerConfigFile), true);

            Video.CopyConfiguration(aTargetConfigurationString);
            Spectroscopy.CopyConfiguration(aTargetConfigurationString);
            Spectroscopy.CopyConfiguration(aTargetConfigurationString);
        }

        public ElvoTraDirectories ElvoTraDirectories { get; }

        public string OriginalPath { get; }
        public string AdjustedPath { get; private set; } = "";
        public string IsUpgradedFile { get; private set; } = "";
        public string ConfigControllerSubsystemsFile { get; private set; } = "";
        public string PiezoScannerConfigFile { get; private set; } = "";
        public string ServiceFailureFile { get; private set; } = "";
        public VideoDirectories Video { get; private set; }
        public SpectroscopyDirectories Spectroscopy { get; private set; }
    }
}
