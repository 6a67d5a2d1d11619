/*
 * Describes what the version updater copies to. Every target carries a description and its list of
 * old-version sources. Single-file and single-folder targets name one destination, while wildcard
 * targets pair a destination folder with a name pattern.
 */
using System.Collections.Generic;

namespace ElvoTra.Base.Persistence.VersionUpdater
{
    /// <summary>
    /// The constructor copies the given sources into a new list in their given order. A null params
    /// array gives an empty list rather than a null one.
    /// </summary>
    public abstract class UpdaterTargetBase : VMBase
    {
        public UpdaterTargetBase(string aTargetDescription, params UpdaterSourceBase[] aSourceInfos)
        {
            TargetDescription = aTargetDescription;
            var list = new List<UpdaterSourceBase>();
            if (aSourceInfos != null)
            {
                list.AddRange(aSourceInfos);
            }
            SourceInfoList = list;
        }

        public string TargetDescription { get; }
        public IEnumerable<UpdaterSourceBase> SourceInfoList { get; }
    }

    public class UpdaterTargetSingleFile : UpdaterTargetSingleObject
    {
        /// <summary>
        /// Unlike the other target types, this path is a public writable field, not a get-only
        /// property.
        /// </summary>
        public string TargetFileNameWithPath;

        public UpdaterTargetSingleFile(string aTargetDescription, string aTargetFileNameWithPath, params UpdaterSourceBase[] aSourceInfos)
            : base(aTargetDescription, aSourceInfos)
        {
            TargetFileNameWithPath = aTargetFileNameWithPath;
        }

        /// <summary>
        /// The path string is used as the display text for this target.
        /// </summary>
        public override string ToString() => TargetFileNameWithPath;               
    }

    public class UpdaterTargetSingleFolder : UpdaterTargetSingleObject
    {
        public UpdaterTargetSingleFolder(string aTargetDescription, string aTargetFolderName, params UpdaterSourceBase[] aSourceInfos): base(aTargetDescription, aSourceInfos) 
        {
            TargetFolderName = aTargetFolderName;
        }

        public string TargetFolderName { get; }

        public override string ToString() => TargetFolderName;
    }

    /// <summary>
    /// A wildcard target stores the destination folder and the pattern separately. The pattern is
    /// matched against names in each source root.
    /// </summary>
    public abstract class UpdaterTargetWildCardBase : UpdaterTargetBase
    {
        protected UpdaterTargetWildCardBase(string aTargetDescription, string aTargetPath, string aWildCardString, params UpdaterSourceBase[] aSourceInfos)
            : base(aTargetDescription, aSourceInfos)
        {
            TargetPath = aTargetPath;
            WildCardString = aWildCardString;
        }

        public string WildCardString { get; }
        public string TargetPath { get; }
    }

    public class UpdaterTargetWildCardFiles : UpdaterTargetWildCardBase
    {
        /// <summary>
        /// Only UpdaterSourceByRootFolder sources are accepted here, narrower than the base type.
        /// The two wildcard classes add nothing but their type.
        /// </summary>
        public UpdaterTargetWildCardFiles(string aTargetDescription, string aTargetPath, string aWildCardString, params UpdaterSourceByRootFolder[] aSourceInfos)
            : base(aTargetDescription, aTargetPath, aWildCardString, aSourceInfos)
        {
        }
    }

    public class UpdaterTargetWildCardFolders : UpdaterTargetWildCardBase
    {
        public UpdaterTargetWildCardFolders(string aTargetDescription, string aTargetPath, string aWildCardString, params UpdaterSourceByRootFolder[] aSourceInfos)
            : base(aTargetDescription, aTargetPath, aWildCardString, aSourceInfos)
        {
        }
    }
}
