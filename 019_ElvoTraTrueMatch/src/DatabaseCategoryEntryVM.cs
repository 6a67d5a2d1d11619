/*
 * Holds one database category (its ID, name and entry count) for display and tracks whether it is
 * included in searches. The flag can change two ways: the property setter notifies and raises
 * OnCategoryUseChanged only on a real change, while SetUseCategoryForSearchSilent assigns directly
 * and notifies without raising the event.
 */
using System;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class DatabaseCategoryEntryVM : VMBase
    {
        private bool useCategoryForSearch;

        public DatabaseCategoryEntryVM(Guid aID, string aCategoryName, uint aCount)
        {
            ID = aID;
            CategoryName = aCategoryName;
            Count = aCount;
        }

        public Guid ID { get; }
        public uint Count { get; }
        public string CategoryName { get; }

        /// <summary>
        /// Assigns even when the value is unchanged and never raises OnCategoryUseChanged, so many
        /// entries can be set at once without each one triggering the event handlers.
        /// </summary>
        public void SetUseCategoryForSearchSilent(bool aUseForSearch)
        {
            useCategoryForSearch = aUseForSearch;
            Changed(nameof(UseCategoryForSearch));
        }

        public bool UseCategoryForSearch
        {
            get => useCategoryForSearch;
            set
            {
                if (useCategoryForSearch != value)
                {
                    useCategoryForSearch = value;
                    PropChanged(nameof(UseCategoryForSearch));
                    OnCategoryUseChanged?.Invoke();
                }
            }
        }

        public event Action OnCategoryUseChanged;

        public override string ToString() => ID + " - " + CategoryName + " - UseForSearch: " + UseCategoryForSearch;
    }
}
