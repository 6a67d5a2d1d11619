/*
 * Groups the view models that the combined particle list view binds to: the list itself, sort
 * settings, selection, flags, filter, actions and group navigation commands.
 */
using ElvoTra.Base;
using ElvoTra.ParticleScout.Formula;

namespace ElvoTra.ParticleScout.ParticleManager
{
	public class ParticleListCombinedVM : VMBase
	{
		/// <summary>
		/// The list and sort settings VMs are created with this object and cannot be replaced. The
		/// other members are assigned by the owner through plain setters that raise no
		/// notification.
		/// </summary>
		public ParticleListVM ParticleListVM { get; } = new ParticleListVM();

		public SelectionChangerVM SelectionChangerVM { get; set; }

		public FlagChangerVM FlagChangerVM { get; set; }

		public ParticleFilterCombinedVM ParticleFilterCombinedVM { get; set; }

		public ParticleManagerActionsVM ParticleManagerActionsVM { get; set; }

		public SortSettingsVM SortSettingsVM { get; } = new SortSettingsVM();

		public ActionCommand SelectPreviousGroupParticleCommand { get; set; }

        public ActionCommand SelectNextGroupParticleCommand { get; set; }

        /// <summary>
        /// Controls whether the previous and next group particle buttons are shown. A notification
        /// is raised only when the value changes.
        /// </summary>
        private bool showSelectPreviousNextGroupParticleButtons;
        public bool ShowSelectPreviousNextGroupParticleButtons
        {
            get => showSelectPreviousNextGroupParticleButtons;
            set
            {
                if (showSelectPreviousNextGroupParticleButtons != value)
                {
                    showSelectPreviousNextGroupParticleButtons = value;
                    PropChanged(nameof(ShowSelectPreviousNextGroupParticleButtons));
                }
            }
        }

	}
}
