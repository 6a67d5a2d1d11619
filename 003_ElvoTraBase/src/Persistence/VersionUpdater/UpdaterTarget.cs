/*
 * Describes where legacy data can be found for the version updater. The base type stores a numeric
 * version and a display name, and each subclass adds one location: a root folder, a folder name or
 * a file name.
 */
namespace ElvoTra.Base.Persistence.VersionUpdater
{
    public abstract class UpdaterSourceBase
    {
        /// <summary>
        /// In the updaters shown this is the version without its dot, for example 61 for "ElvoTra
        /// Suite 6.1" and 53 for 5.3.
        /// </summary>
        public readonly int SourceVersionNumber;
        public readonly string SourceVersion;
        public UpdaterSourceBase(int aSourceVersionNumber, string aSourceVersion)
        {
            SourceVersion = aSourceVersion;
            SourceVersionNumber = aSourceVersionNumber;
        }
    }

    /// <summary>
    /// Every updater shown uses this type, and passes a root folder that ends in a backslash.
    /// </summary>
    public class UpdaterSourceByRootFolder : UpdaterSourceBase
    {
        public UpdaterSourceByRootFolder(int aSourceVersionNumber, string aSourceVersion, string aSourceRootFolder)
            : base(aSourceVersionNumber, aSourceVersion)
        {
            SourceRootFolder = aSourceRootFolder;
        }

        public string SourceRootFolder { get; }
    }

    public class UpdaterSourceByFolderName : UpdaterSourceBase
    {
        public UpdaterSourceByFolderName(int aSourceVersionNumber, string aSourceVersion, string aSourceFolderName)
            : base(aSourceVersionNumber, aSourceVersion)
        {
            SourceFolderName = aSourceFolderName;
        }

        public string SourceFolderName { get; }
    }

    public class UpdaterSourceByFileName : UpdaterSourceBase
    {
        public UpdaterSourceByFileName(int aSourceVersionNumber, string aSourceVersion, string aSourceFileName)
            : base(aSourceVersionNumber, aSourceVersion)
        {
            SourceFileName = aSourceFileName;
        }

        public string SourceFileName { get; }
    }
}
