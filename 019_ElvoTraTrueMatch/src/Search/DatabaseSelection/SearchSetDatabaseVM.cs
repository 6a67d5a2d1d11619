/*
 * Per-database row state inside a search-set editor: whether the database is used for search, its
 * include and exclude tokens, and a derived ShowInExclude flag. The public setters raise
 * PropChanged and OnUseForSearchChanged when the value changes. The internal "silent" setters
 * instead assign directly, call Changed, and skip OnUseForSearchChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    public class SearchSetDatabaseVM : VMBase
    {
        bool useForSearch;
        bool showInExclude;
        IEnumerable<string> includeTokens = new List<string>();
        IEnumerable<string> excludeTokens = new List<string>();

        public ElvoTra.TrueMatch.Search.DatabaseSelection.DatabaseCategorySelectionListVM CategorySelectionVM { get; } = new ElvoTra.TrueMatch.Search.DatabaseSelection.DatabaseCategorySelectionListVM();

        public SearchSetDatabaseVM(Guid? aDatabaseIDOrNull = null)
        {
            DatabaseIDOrNull = aDatabaseIDOrNull;
        }

        public Guid? DatabaseIDOrNull { get; }
        public string Name { get; set; }
        public string LoadErrorString { get; set; }
        
        /// <summary>
        /// Raised by UseForSearch, IncludeTokens and ExcludeTokens changes, not only by
        /// UseForSearch.
        /// </summary>
        public event System.Action OnUseForSearchChanged;

        /// <summary>
        /// Assigns without the equality check, raises no OnUseForSearchChanged, and does not
        /// recompute ShowInExclude.
        /// </summary>
        public void SetUseForSearchSilent(bool aUseForSearch)
        {
            useForSearch = aUseForSearch;
            Changed("UseForSearch");
        }

        public bool UseForSearch
        {
            get { return useForSearch; }
            set
            {
                // Only a real change notifies, fires the event and then recomputes ShowInExclude.
                if (useForSearch != value)
                {
                    useForSearch = value;
                    PropChanged("UseForSearch");
                    OnUseForSearchChanged?.Invoke();
                    ShowOrHideInExclude();
                }
            }
        }

        public bool ShowInExclude
        {
            get { return showInExclude; }
            set
            {
                if (showInExclude != value)
                {
                    showInExclude = value;
                    PropChanged("ShowInExclude");
                }
            }
        }

        /// <summary>
        /// True only when the database is used for search and has at least one include or exclude
        /// token. For example, UseForSearch false with two exclude tokens gives false.
        /// </summary>
        public void ShowOrHideInExclude()
        {
            bool anyIncludeOrExclude = UseForSearch && (ExcludeTokens.Any() || IncludeTokens.Any());
            ShowInExclude = anyIncludeOrExclude;
        }

        public IEnumerable<string> IncludeTokens
        {
            get { return includeTokens; }
            set
            {
                // The comparison is by reference, so assigning a new sequence with the same
                // contents still counts as a change. This setter does not recompute ShowInExclude.
                if (includeTokens != value)
                {
                    includeTokens = value;
                    PropChanged("IncludeTokens");
                    OnUseForSearchChanged?.Invoke();
                }
            }
        }
       

        public IEnumerable<string> ExcludeTokens
        {
            get { return excludeTokens; }
            set
            {
                if (excludeTokens != value)
                {
                    excludeTokens = value;
                    PropChanged("ExcludeTokens");
                    OnUseForSearchChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Unlike ExcludeTokens, this refreshes ShowInExclude and raises no OnUseForSearchChanged.
        /// </summary>
        internal void SetExcludeTokensSilent(List<string> aExcludeNames)
        {
            excludeTokens = aExcludeNames;
            Changed("ExcludeTokens");
            ShowOrHideInExclude();
        }

        internal void SetIncludeTokensSilent(List<string> aIncludeNames)
        {
            includeTokens = aIncludeNames;
            Changed("IncludeTokens");
            ShowOrHideInExclude();
        }
    }
}
