/*
 * Bundles the copy pairs found for one update target with its descriptions and the source version
 * they came from, so that they can be shown and chosen as one entry.
 */
#region using


#endregion

namespace ElvoTra.Base.Persistence.VersionUpdater
{
    public class SourceAndTargetVM : VMBase
    {
        public readonly SourceAndTarget[] SourceAndTargets;
        public readonly int SourceVersionNumber;

        public SourceAndTargetVM(SourceAndTarget[] aCopyInfos, string aDescription, string aSourceDescription, int aSourceVersionNumber)
        {
            this.SourceAndTargets = aCopyInfos;
            this.Description = aDescription;
            this.SourceDescription = aSourceDescription;
            this.SourceVersionNumber = aSourceVersionNumber;
        }

        public string Description { get; }

        public string SourceDescription { get; }

        /// <summary>
        /// Set to true by UpdaterAnalyser for every entry of the newest source version group.
        /// </summary>
        public bool IsChecked { get; set; }
    }
}
