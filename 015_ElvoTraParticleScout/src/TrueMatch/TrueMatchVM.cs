/*
 * View model for the TrueMatch panel. TrueMatchModel sets its combined database view model and
 * fills its particle detail view model when the search selection changes. Visibility changes are
 * raised only when the value actually changes.
 */
using ElvoTra.Base;
using ElvoTra.ParticleScout.ParticleManager;
using ElvoTra.TrueMatch;

namespace ElvoTra.ParticleScout.TrueMatch
{
    public class TrueMatchVM : VMBase
    {
        public DatabaseCombinedVM DatabaseCombinedVM
        {
            get;
            set;
        }

        private bool isVisible;

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                // The guard skips PropChanged when the value is unchanged, so setting the same
                // value twice raises no notification.
                if ( isVisible != value )
                {
                    isVisible = value;
                    PropChanged( nameof( IsVisible ) );
                }
            }
        }

        public ParticleDetailVM SelectedParticleVM { get; } = new ParticleDetailVM();
    }
}
