/*
 * Adapts one searched spectrum for display inside its parent SearchSpectraVM. It exposes the
 * spectrum's visible filtered results as SearchResults, numbers the top-level results and tracks
 * whether some results are hidden. It copies the list reference rather than observing it, so
 * UpdateSearchResults must run after the spectrum's lists change. Its commands show hidden results
 * or remove all results after confirmation.
 */
using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class SearchSpectrumVM : VMBase
    {
        public SearchSpectrumVM(SearchSpectraVM aSearchSpectraVM, SearchSpectrum aSearchSpectrum)
        {
            Caption = aSearchSpectrum.OriginalSpectrumArbitrarySpaced.Caption;
            SearchSpectrum = aSearchSpectrum;
            SearchSpectraVM = aSearchSpectraVM;
            // The constructor only takes the reference; numbering and the hidden flag are set
            // later by UpdateSearchResults.
            SearchResults = aSearchSpectrum.SearchResultsFilteredVisible;

            // Each command is enabled only while its predicate holds: some results hidden, or at
            // least one result present.
            ShowHiddenResultsCommand = new ActionCommand(() => showHiddenResults(), () => SomeSearchResultsAreHidden);
            RemoveAllResultsCommand = new ActionCommand(() => removeAllResults(), () => HasSearchResults);
        }

        public SearchSpectrum SearchSpectrum { get; }
        public string Caption { get; }

        public ActionCommand RemoveAllResultsCommand { get; }

        public SearchSpectraVM SearchSpectraVM { get; }
        /// <summary>
        /// Found by a linear search on every read; -1 when this VM is not in the parent's list.
        /// </summary>
        public int SearchSpectrumIndex => SearchSpectraVM.SearchSpectrumVMList.IndexOf(this);

        /// <summary>
        /// Numbers top-level items from 1 and skips sub-items. Example: [A, A-sub, B] gives A = 1
        /// and B = 2, and the sub-item keeps whatever number it had before.
        /// </summary>
        public static void SetResultCounters(List<SearchResultVM> aList)
        {
            if (aList == null)
                return;
            int num = 1;
            for (int index = 0; index < aList.Count; ++index)
            {
                if (!aList[index].IsSubItem)
                    aList[index].ResultNumber = num++;
            }
        }

        public void UpdateSearchResults()
        {
            SearchResults = SearchSpectrum.SearchResultsFilteredVisible;
            SetResultCounters(SearchResults);
            updateSomeSearchResultsAreHiddenAndNotEnoughResults();
        }

        private void updateSomeSearchResultsAreHiddenAndNotEnoughResults()
        {
            OverlapSkipping = SearchSpectrum.OverlapSkipping;
            // Compares counts, so results dropped by the filters and results hidden by the user
            // both count. Example: 10 results in all and 7 visible gives true.
            if (SearchSpectrum.SearchResultsFilteredVisible != null && SearchSpectrum.AllSearchResults != null)
                SomeSearchResultsAreHidden = SearchSpectrum.SearchResultsFilteredVisible.Count != SearchSpectrum.AllSearchResults.Count;
            else
                SomeSearchResultsAreHidden = false;
        }

        private List<SearchResultVM> searchResults;

        public List<SearchResultVM> SearchResults
        {
            get => searchResults;
            set
            {
                if (searchResults != value)
                {
                    searchResults = value;
                    PropChanged(nameof(SearchResults));
                }
            }
        }

        public bool SomeSearchResultsAreHidden { get => someSearchResultsAreHidden; set { if (someSearchResultsAreHidden != value) { someSearchResultsAreHidden = value; PropChanged(nameof(SomeSearchResultsAreHidden)); } } }
        public bool OverlapSkipping { get => overlapSkipping; set { if (overlapSkipping != value) { overlapSkipping = value; PropChanged(nameof(OverlapSkipping)); } } }
        public ActionCommand ShowHiddenResultsCommand { get; }
        private bool someSearchResultsAreHidden;
        private bool overlapSkipping;

        private void showHiddenResults()
        {
            // Resets IsVisible on every result before switching to the unfiltered list, so both
            // user hiding and option filters are undone.
            SearchSpectrum.AllSearchResults?.ForEach(x => x.IsVisible = true);
            SearchSpectrum.ShowHiddenResults();
            UpdateSearchResults();
        }

        private void removeAllResults()
        {
            // Cancelling leaves the results untouched.
            if (DialogHelper.ShowOKCancel("Remove all results?").IsNoOrCancel())
                return;

            // With null, filtering yields an empty list, so SearchResults becomes empty,
            // OverlapSkipping turns false and the hidden flag resets to false.
            SearchSpectrum.SetAllSearchResults(null);
            UpdateSearchResults();
        }

        public bool HasSearchResults => SearchResults != null && SearchResults.Count > 0;
        public override string ToString() => Caption + " Index = " + SearchSpectrumIndex;
    }
}
