/*
 * Derives the Microscope Control paths by appending fixed relative names to the base folders of an
 * ElvoTraDirectories, so those base paths must end in a backslash. The database, image archive and
 * workflow paths are fixed at construction. AdjustedPath and ConfigFile stay empty until
 * SetConfigurationFolderString is called. CopyConfiguration reads ConfigFile, so calling it first
 * copies nothing, because File.Exists returns false for an empty path.
 */
namespace ElvoTra.Base.Persistence
{
    public class MicroscopeControlAppDirectories
    {
        public MicroscopeControlAppDirectories(ElvoTraDirectories aElvoTraDirectories)
        {
            // With a null or empty folder string, AdjustedPath equals OriginalPath, and this
            // trailing backslash keeps ConfigFile inside the Microscope Control folder.
            string subDir = @"Microscope Control\";
            OriginalPath = aElvoTraDirectories.ElvoTraSuiteConfigPath + subDir;

            ElvoTraObjectiveDatabaseFile = aElvoTraDirectories.ElvoTraSuiteCommonFilesPath + @"ObjectiveDatabase\ElvoTraObjectiveDatabase.xml";
            ElvoTraObjectiveDatabaseImagesZIPFile = aElvoTraDirectories.ElvoTraSuiteCommonFilesPath + @"ObjectiveDatabase\Images.zip";
            CustomSequenceAllUserPath = aElvoTraDirectories.ElvoTraSuiteCommonUserDefaultsPath + @"UserWorkflows\";
        }

        public void SetConfigurationFolderString(string aConfigurationFolderStringOrNull)
        {
            aConfigurationFolderStringOrNull = FileHelper.EnsureFolderBackslashIfNotEmptyNullable(aConfigurationFolderStringOrNull);
            AdjustedPath = OriginalPath + aConfigurationFolderStringOrNull;

            ConfigFile = AdjustedPath + "MicroscopeControlConfig.xml";
        }

        public void CopyConfiguration(string aTargetConfigurationString)
        {
            // The target is built from OriginalPath, not AdjustedPath, so the copy lands beside
            // the active configuration folder.
            aTargetConfigurationString = FileHelper.EnsureFolderBackslashIfNotEmpty(aTargetConfigurationString);
            string targetPath = OriginalPath + aTargetConfigurationString;
            System.IO.Directory.CreateDirectory(targetPath);

            if (System.IO.File.Exists(ConfigFile))
                System.IO.File.Copy(ConfigFile, targetPath + System.IO.Path.GetFileName(ConfigFile), true);
        }

        public string OriginalPath { get; }
        public string AdjustedPath { get; private set; } = "";
        public string ConfigFile { get; private set; } = "";
        
        public string ElvoTraObjectiveDatabaseFile { get; }
        public string ElvoTraObjectiveDatabaseImagesZIPFile { get; }

        public string CustomSequenceAllUserPath { get; }
    }
}
