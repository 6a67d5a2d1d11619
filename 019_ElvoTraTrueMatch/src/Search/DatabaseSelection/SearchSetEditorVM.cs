/*
 * Holds the bindable state of a search-set editor. That is a fixed caption, description and
 * category display flag, the selectable set VMs, the selected set, the per-database VMs and three
 * commands. The setters raise PropChanged only when the reference changes. The selected-set setter
 * also raises OnSelectedSearchSetChanged, while SetSelectedSearchSetSilent updates the selection
 * without that event, so an owner can change it without re-entering its own handler.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    public class SearchSetEditorVM : VMBase
    {
        private SearchSetVM selectedSearchSet; // Has to be set silent first
        private List<SearchSetVM> availableSearchSets = new List<SearchSetVM>();
        private List<SearchSetDatabaseVM> databases = new List<SearchSetDatabaseVM>();

        public SearchSetEditorVM(string aCaption, string aDescriptionText, bool aShowSTJapanCategoriesInsteadOfButton = false)
        {
            Caption = aCaption;
            DescriptionText = aDescriptionText;
            ShowSTJapanCategoriesInsteadOfButton = aShowSTJapanCategoriesInsteadOfButton;
        }

        public string Caption { get; }

        public string DescriptionText { get; }

        public bool ShowSTJapanCategoriesInsteadOfButton { get; }

        public List<SearchSetVM> AvailableSearchSets 
        {
            get { return availableSearchSets; }
            set
            {
                // Compared by reference, so changing the current list and assigning it again
                // raises no notification.
                if (availableSearchSets != value)
                {
                    availableSearchSets = value;
                    PropChanged(nameof(AvailableSearchSets));
                }
            }
        }

        public void SetSelectedSearchSetSilent(SearchSetVM aSearchSet)
        {
            selectedSearchSet = aSearchSet;
            Changed(nameof(SelectedSearchSet));
        }

        public SearchSetVM SelectedSearchSet
        {
            get { return selectedSearchSet; }
            set
            {
                if (selectedSearchSet != value)
                {
                    selectedSearchSet = value;
                    PropChanged(nameof(SelectedSearchSet));
                    // Raised after the property notification, and only on a real change.
                    // SearchSetEditor subscribes here to map the picked VM back to its model.
                    OnSelectedSearchSetChanged?.Invoke();
                }
            }
        }

        public event Action OnSelectedSearchSetChanged;

        public List<SearchSetDatabaseVM> Databases
        {
            get { return databases; }
            set
            {
                // The same reference rule as for AvailableSearchSets applies here.
                if (databases != value)
                {
                    databases = value;
                    PropChanged(nameof(Databases));
                }
            }
        }

        public ActionCommand AddUserDefinedSearchSetCommand { get; set; }

        public ActionCommand DeleteSearchSetCommand { get; set; }

        public ActionCommand ToggleAllCommand { get; set; }
    }
}
