/*
 * View model for the particle sort choice: it holds the comparer list, the selected comparer and a
 * reverse flag. Changing the selection or Reverse raises OnSettingsChanged, but only while a
 * comparer is selected. Listeners then read CurrentSettings. When the comparer list is replaced, a
 * comparer is re-selected by name preference, so a choice survives a rebuild if the new list has a
 * comparer with the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.ParticleManager
{
    public class SortSettingsVM : VMBase
    {
        private SortComparer selectedComparer;
        private List<SortComparer> possibleComparers;
        private bool reverse;
        #region Construction

        public SortSettingsVM()
        {
            // Lets the view raise the change event on demand. Like the other triggers, it does
            // nothing while no comparer is selected.
            TriggerChangedCommand = new ActionCommand(() => sendSettingsChanged());
        }

        public void UpdateSortComparers(List<SortComparer> aSortComparers)
        {
            // ToList always creates a new instance, so the PossibleComparers setter's inequality
            // check passes and re-selection runs on every call.
            PossibleComparers = aSortComparers.OrderBy(x => x.Name).ToList();
        }

        #endregion

        #region Events
        public event Action OnSettingsChanged;
        #endregion

        #region Start - Properties
        public ActionCommand TriggerChangedCommand { get; }

        public SortSettings CurrentSettings
        {
            get
            {
                // Falls back to the Name comparer so callers always get usable settings, even
                // though no change event fires in this state.
                if (selectedComparer == null)
                {
                    return new SortSettings(Reverse, SortComparerProvider.Name);
                }
                else
                {
                    return new SortSettings(Reverse, selectedComparer);
                }
            }
        }

        private void sendSettingsChanged()
        {
            if(selectedComparer == null)
            {
                return;
            }
            OnSettingsChanged?.Invoke();
        }

        public SortComparer SelectedComparer
        {
            get { return selectedComparer; }
            set
            {
                // Reference comparison: assigning the same comparer raises neither PropChanged nor
                // the settings event.
                if (selectedComparer != value)
                {
                    selectedComparer = value;
                    PropChanged(nameof(SelectedComparer));

                    sendSettingsChanged();
                }
            }
        }

        public List<SortComparer> PossibleComparers
        {
            get { return possibleComparers; }
            set
            {
                if (possibleComparers != value)
                {
                    // Captured before the list is replaced, because the new list is searched by
                    // this comparer's name.
                    var oldSelected = SelectedComparer;
                    possibleComparers = value;
                    PropChanged(nameof(PossibleComparers));

                    SortComparer sortComparer = null;

                    if (possibleComparers != null)
                    {
                        if (oldSelected != null)
                        {
                            // Matched by Name, not by reference, because GetAllComparers creates
                            // new property comparers on each call.
                            sortComparer = possibleComparers.FirstOrNull(x => x.Name == oldSelected.Name);
                        }
                        // Fallback order: previous name, then the Area property, then Particle
                        // Name, then the first entry. Example: if "Material" was selected and is
                        // missing from the new list, Area is chosen when present.
                        if (sortComparer == null)
                        {
                            sortComparer = possibleComparers.FirstOrNull(x => x.Name == DefinedPropertyDescriptions.Area.Name);
                        }
                        if (sortComparer == null)
                        {
                            sortComparer = possibleComparers.FirstOrNull(x => x.Name == SortComparerProvider.Name.Name);
                        }
                        if (sortComparer == null)
                        {
                            sortComparer = possibleComparers.FirstOrNull();
                        }
                    }

                    // The result is null when the list is null or empty. Assigning it raises
                    // PropChanged and, if the choice changed and is non-null, one settings event
                    // after the list's own PropChanged.
                    SelectedComparer = sortComparer;
                }
            }
        }

        public bool Reverse
        {
            get { return reverse; }
            set
            {
                // Same pattern as SelectedComparer: only a real change notifies, and the event is
                // still skipped when no comparer is selected.
                if (reverse != value)
                {
                    reverse = value;
                    PropChanged(nameof(Reverse));

                    sendSettingsChanged();
                }
            }
        }
        #endregion
    }
}
