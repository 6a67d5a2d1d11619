/*
 * Immutable carrier of the values Configure applies: the target folder, the file name, and flags
 * for resetting the file counter and for never overwriting.
 */
namespace ElvoTra.COM
{
    public class ConfigureProjectSaverSettings
    {
        public ConfigureProjectSaverSettings(
            string aFolderName, string aFileName, bool aResetFileCounter, bool aNeverOverride)
        {
            FolderName = aFolderName;
            FileName = aFileName;
            ResetFileCounter = aResetFileCounter;
            NeverOverride = aNeverOverride;
        }

        public string FolderName { get; }
        public string FileName { get; }
        public bool ResetFileCounter { get; }
        public bool NeverOverride { get; }
    }
}
