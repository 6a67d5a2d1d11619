using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// MVVM <see cref="QuickFilterManager"/>. Holds a list of <see cref="QuickFilterVM"/>.
    /// </summary>
    public class QuickFilterManagerVM : VMBase
    {
        private QuickFilterVM selectedQuickFilter;

        /// <summary>
        /// Create.
        /// </summary>
        public QuickFilterManagerVM()
        {
            QuickFilters.CollectionChanged += quickFilters_CollectionChanged;
        }

        private void quickFilters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps the selection pointing only at a filter still in the list; clearing it also
            // raises OnSelectedQuickFilterChanged.
            if (SelectedQuickFilter != null && !QuickFilters.Contains(SelectedQuickFilter))
                SelectedQuickFilter = null;
        }

        /// <summary>
        /// List of available quick filters.
        /// </summary>
        public ObservableCollection<QuickFilterVM> QuickFilters { get; } = new ObservableCollection<QuickFilterVM>();

        /// <summary>
        /// The currently selected filter.
        /// </summary>
        public QuickFilterVM SelectedQuickFilter
        {
            get { return selectedQuickFilter; }
            set
            {
                // Reference comparison: re-selecting the same filter raises no change
                // notifications.
                if (selectedQuickFilter != value)
                {
                    selectedQuickFilter = value;
                    PropChanged(nameof(SelectedQuickFilter));
                    // Raised after PropChanged, so listeners see the new value already set.
                    OnSelectedQuickFilterChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Event that fires whenever the selected filter changed.
        /// </summary>
        public event Action OnSelectedQuickFilterChanged;

        /// <summary>
        /// The <see cref="FormulaEditorVM"/>.
        /// </summary>
        public FormulaEditorVM FormulaEditorVM { get; set; }

        /// <summary>
        /// User wants to create a new filter.
        /// </summary>
        public ActionCommand AddNewQuickFilterCommand { get; set; }

        /// <summary>
        /// User wants to delete an existing filter.
        /// </summary>
        public ActionCommand DeleteFromQuickFiltersCommand { get; set; }
    }
}
