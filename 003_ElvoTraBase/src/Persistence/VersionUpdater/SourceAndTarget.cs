/*
 * Models copy items as an immutable hierarchy: an abstract base that holds an optional
 * description, and two subclasses that pair a source with a target, one for a single file and one
 * for a whole folder.
 */
namespace ElvoTra.Base.Persistence.VersionUpdater
{
    /// <summary>
    /// One item that the version updater copies from an older version's place to the current one.
    /// </summary>
    public abstract class SourceAndTarget
    {
        /// <summary>
        /// Protected, so items are made only through the file or folder subclasses; null means no
        /// description.
        /// </summary>
        protected SourceAndTarget(string aDescriptionOrNull)
        {
            DescriptionOrNull = aDescriptionOrNull;
        }

        public string DescriptionOrNull { get; }
    }

    public class SourceAndTargetFile : SourceAndTarget
    {
        public SourceAndTargetFile(string aSourceFileName, string aTargetFileName, string aDescriptionOrNull = null) : base(aDescriptionOrNull)
        {
            SourceFileName = aSourceFileName;
            TargetFileName = aTargetFileName;
        }

        public string SourceFileName { get; }
        public string TargetFileName { get; }

        /// <summary>
        /// Example: source "a.cfg" and target "b.cfg" print as "a.cfg -&gt; b.cfg"; the description
        /// is not part of the text.
        /// </summary>
        public override string ToString() => SourceFileName + " -> " + TargetFileName;
    }

    public class SourceAndTargetFolder : SourceAndTarget
    {
        public SourceAndTargetFolder(string aSourceFolderName, string aTargetFolderName, string aDescriptionOrNull = null) : base(aDescriptionOrNull)
        {
            SourceFolderName = aSourceFolderName;
            TargetFolderName = aTargetFolderName;
        }

        public string SourceFolderName { get; }
        public string TargetFolderName { get; }

        public override string ToString() => SourceFolderName + " -> " + TargetFolderName;
    }
}
