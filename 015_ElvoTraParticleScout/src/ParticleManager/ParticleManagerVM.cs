using ElvoTra.Base;

namespace ElvoTra.ParticleScout.ParticleManager
{
    /// <summary>
    /// The particle manager screen: the particle list with its sort, filter, flag and selection parts,
    /// the details of the selected particles, the image viewer and the actions.
    /// </summary>
    public class ParticleManagerVM : VMBase
    {
        private bool demoMode;
        private ParticleManagerActionsVM particleManagerActionsVM;
        private ParticleManagerViewerVM particleManagerViewerVM;

        public ParticleListCombinedVM ParticleListCombinedVM { get; } = new ParticleListCombinedVM();

        public ParticleDetailVM SelectedParticleVM { get; } = new ParticleDetailVM();

        public ParticleManagerActionsVM ParticleManagerActionsVM { get => particleManagerActionsVM; set { particleManagerActionsVM = value; PropChanged(); } }

        public ParticleManagerViewerVM ParticleManagerViewerVM { get => particleManagerViewerVM; set { particleManagerViewerVM = value; PropChanged(); } }

        /// <summary>
        /// Without licence only a few particles are kept, and the screen says so.
        /// </summary>
        public bool DemoMode { get => demoMode; set { demoMode = value; PropChanged(); } }
    }
}
