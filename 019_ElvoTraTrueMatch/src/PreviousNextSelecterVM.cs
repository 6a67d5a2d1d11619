/*
 * Holds the bindable state of the previous/next controls: six commands that PreviousNextSelecter
 * assigns after construction, and a flag that shows the material buttons.
 */
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class PreviousNextSelecterVM : VMBase
    {
        private bool showPreviousNextMaterialButtons;

        public ActionCommand SelectPreviousCommand { get; set; }

        public ActionCommand SelectNextCommand { get; set; }

        public ActionCommand SelectPreviousSortedCommand { get; set; }

        public ActionCommand SelectNextSortedCommand { get; set; }

        public bool ShowPreviousNextMaterialButtons
        {
            get => showPreviousNextMaterialButtons;
            set
            {
                // Notifies only on a real change, so repeated assignments cause no redundant
                // binding updates.
                if (showPreviousNextMaterialButtons != value)
                {
                    showPreviousNextMaterialButtons = value;

                    PropChanged(nameof(ShowPreviousNextMaterialButtons));
                }
            }
        }

        public ActionCommand SelectPreviousMaterialCommand { get; set; }

        public ActionCommand SelectNextMaterialCommand { get; set; }
    }

}
