/*
 * Holds one database's category entries and a text counting how many of them are used for search.
 * Each entry's OnCategoryUseChanged is subscribed only while that entry is in AvailableCategories,
 * so toggling an entry refreshes SelectionText and then raises OnAnyUseForSearchChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    /// <summary>
    /// The categories of one database with a check box each, and a short text of what is selected.
    /// </summary>
    public class DatabaseCategorySelectionListVM : VMBase
    {
        private List<DatabaseCategoryEntryVM> availableCategories = new List<DatabaseCategoryEntryVM>();

        public List<DatabaseCategoryEntryVM> AvailableCategories
        {
            get => availableCategories;
            set
            {
                // Unsubscribing the old entries first stops replaced entries from still updating
                // this list.
                availableCategories.ForEach(x => x.OnCategoryUseChanged -= categoryUseChanged);
                // Null becomes an empty list, so Count and ForEach never meet null.
                availableCategories = value ?? new List<DatabaseCategoryEntryVM>();
                availableCategories.ForEach(x => x.OnCategoryUseChanged += categoryUseChanged);
                PropChanged();
                PropChanged(nameof(HasCategories));
                UpdateSelectionText();
            }
        }

        public bool HasCategories => availableCategories.Count > 0;

        public string SelectionText { get; private set; }

        public event Action OnAnyUseForSearchChanged;

        public void UpdateSelectionText()
        {
            int used = availableCategories.Count(x => x.UseCategoryForSearch);
            // With 2 of 5 used this gives "2 of 5 Categories"; an empty list gives 0 == 0 and so
            // "All Categories".
            SelectionText = used == availableCategories.Count ? "All Categories" : used + " of " + availableCategories.Count + " Categories";
            PropChanged(nameof(SelectionText));
        }

        private void categoryUseChanged()
        {
            UpdateSelectionText();
            OnAnyUseForSearchChanged?.Invoke();
        }
    }
}
