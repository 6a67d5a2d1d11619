/*
 * View model for the combined particle filter, holding the view models of its three parts and
 * whether the user filter dialog is open.
 */
using ElvoTra.Base;
using ElvoTra.ParticleScout.Formula;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public class ParticleFilterCombinedVM : VMBase
    {
        private FilterFlagChangerVM singleFlagChangerVM;
        private bool particleFilterUserDialogOpen;

        /// <summary>
        /// These two plain auto-properties raise no change notification, so they must be set before
        /// the view binds to them.
        /// </summary>
        public FormulaEditorWithManagerVM FormulaEditorWithManagerVM { get; set; }

        public FilterFlagChangerListVM FilterFlagChangerListVM { get; set; }

        public FilterFlagChangerVM SingleFlagChangerVM
        {
            get => singleFlagChangerVM;
            set
            {
                if (singleFlagChangerVM != value)
                {
                    singleFlagChangerVM = value;
                    PropChanged(nameof(SingleFlagChangerVM));
                }
            }
        }

        /// <summary>
        /// Set to false by ParticleFilterCombined.Deinitialize. A notification is raised only on an
        /// actual change.
        /// </summary>
        public bool ParticleFilterUserDialogOpen
        { 
            get => particleFilterUserDialogOpen;
            set
            {
                if (particleFilterUserDialogOpen != value)
                {
                    particleFilterUserDialogOpen = value;
                    PropChanged(nameof(ParticleFilterUserDialogOpen));
                }
            }
        }
    }
}
