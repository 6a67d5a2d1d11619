/*
 * Holds the view-model state for a dialog that lists named masks, filters them by a search string
 * and adds or deletes entries. MaskWithName pairs a fixed name with a mask. RangeMaskPersistenceVM
 * raises a property-change notification when a property really changes, and then reports selection
 * and search changes through events. Its two commands are assigned from outside the class, by
 * whichever object owns it.
 */
using System;
using System.Collections.Generic;
using System;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace ElvoTra.Base
{
    public class MaskWithName
    {
        public MaskWithName(string aName, RangeMask aMask)
        {
            Name = aName;
            Mask = aMask;
        }

        public string Name { get; }
        public RangeMask Mask { get; }
    }

    /// <summary>
    /// The list, selection and search text live here. Loading, filtering and saving are driven from
    /// outside through the two events and the assigned commands.
    /// </summary>
    public class RangeMaskPersistenceVM : VMBase
    {
        public event Action<RangeMask> OnSelectedMaskChanged;
        public event Action<string> OnSearchStringChanged;

        private List<MaskWithName> masks = new List<MaskWithName>();
        private MaskWithName selectedMask;
        private string searchString;

        public RangeMaskPersistenceVM()
        {
            CurrentMaskName = new StringParameter("Mask name");
        }

        public List<MaskWithName> Masks
        {
            get => masks;
            set
            {
                // Comparison is by reference, so assigning a freshly built list always notifies
                // the view, even if its contents are unchanged.
                if (masks != value)
                {
                    masks = value;
                    PropChanged(nameof(Masks));
                }
            }
        }

        public MaskWithName SelectedMask
        {
            get => selectedMask;
            set
            {
                if (selectedMask != value)
                {
                    selectedMask = value;
                    PropChanged(nameof(SelectedMask));
                    // Clearing the selection notifies the view but raises no selection event, so
                    // subscribers only ever receive a non-null mask.
                    if (value != null)
                        OnSelectedMaskChanged?.Invoke(value.Mask);
                }
            }
        }

        public string SearchString
        {
            get => searchString;
            set
            {
                if (searchString != value)
                {
                    searchString = value;
                    PropChanged(nameof(SearchString));
                    // Raised even when the new text is null or empty, so listeners can go back to
                    // the unfiltered list.
                    OnSearchStringChanged?.Invoke(value);
                }
            }
        }

        public StringParameter CurrentMaskName { get; }
        public ActionCommand AddMaskCommand { get; set; }
        public ActionCommand DeleteSelectedMaskCommand { get; set; }
    }
}
