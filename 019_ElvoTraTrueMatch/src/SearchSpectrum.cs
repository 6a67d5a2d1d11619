/*
 * Holds one user spectrum and its search results in three tiers: all results, the filtered
 * results, and the filtered results that are visible. The filtered tier is all results when hidden
 * results are shown; otherwise it is what survives the search options' caption, HQI and overlap
 * filters. Setting all results refilters, and assigning a new filtered list recomputes the visible
 * one. The tiers stay consistent only while changes go through SetAllSearchResults or
 * UpdateFilteredSearchResults. GetDummy and GetDummyList build sample instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public class SearchSpectrum
    {
        public SearchSpectrum(DatabaseSearchOptionsVM aSearchOptionsVM, ArbitrarySpacedRamanSpectrumDB aOriginalSpectrum)
        {
            OriginalSpectrumArbitrarySpaced = aOriginalSpectrum;
            searchOptionsVM = aSearchOptionsVM;
        }

        /// <summary>
        /// The filtered list starts empty, while the visible list stays null until the first
        /// different filtered list is assigned.
        /// </summary>
        private List<SearchResultVM> searchResultsFiltered = new List<SearchResultVM>();
        private List<SearchResultVM> searchResultsFilteredVisible;

        public string Caption => OriginalSpectrumArbitrarySpaced.Caption;
        public ArbitrarySpacedRamanSpectrumDB OriginalSpectrumArbitrarySpaced { get; private set; }

        public void UpdateFilteredSearchResults(bool aShowHiddenResults = false)
        {
            // This skips the filters and reuses the very same AllSearchResults list instance as
            // the filtered list.
            if(aShowHiddenResults)
            {
                SearchResultsFiltered = AllSearchResults;
                return;
            }

            SearchResultsFiltered = filterSearchResults(AllSearchResults, searchOptionsVM);
        }

        public List<SearchResultVM> AllSearchResults { get; private set; }

        public void SetAllSearchResults(List<SearchResultVM> aList, bool aOverlapSkipping = false)
        {
            // OverlapSkipping is forced to false whenever the list is null.
            OverlapSkipping = aOverlapSkipping && aList != null;
            setAllSearchResults(aList);
        }

        private void setAllSearchResults(List<SearchResultVM> aList)
        {
            // Assigning the same list instance again does nothing, so a list changed in place
            // needs an explicit UpdateFilteredSearchResults call.
            if (AllSearchResults != aList)
            {
                AllSearchResults = aList;
                UpdateFilteredSearchResults();
            }
        }
        private readonly DatabaseSearchOptionsVM searchOptionsVM;

        /// <summary>
        /// A null input gives an empty list and null options give an unfiltered copy. The HQI and
        /// overlap thresholds apply only to top-level items. Example: a parent with BetterHQI 0.7
        /// against a minimum of 0.8 is dropped, and so are its sub-items.
        /// </summary>
        private static List<SearchResultVM> filterSearchResults(List<SearchResultVM> aSearchResults, DatabaseSearchOptionsVM aSearchOptionsVM)
        {
            var searchResults = new List<SearchResultVM>();
            if (aSearchResults == null)
                return searchResults;

            searchResults = aSearchResults.ToList();

            if (aSearchOptionsVM != null)
            {
                if (!string.IsNullOrWhiteSpace(aSearchOptionsVM.SearchResultFilterCaptionText.Value))
                    searchResults = aSearchResults.Where((aEntry) => aEntry.Caption.ContainsIgnoreCase(aSearchOptionsVM.SearchResultFilterCaptionText.Value)).ToList();
                float minHQI = aSearchOptionsVM.MinimumHQI.Value;
                float minOverlap = aSearchOptionsVM.MinimumOverlap.Value;
                searchResults = searchResults.Where(x => x.IsSubItem || x.BetterHQI >= minHQI).ToList();
                searchResults = searchResults.Where(x => x.IsSubItem || x.OverlapWavenumbers >= minOverlap).ToList();
                // Tests against the list from the previous steps, so a sub-item is kept only if
                // its parent passed the caption, HQI and overlap filters.
                searchResults = searchResults.Where(x => !x.IsSubItem || x.ParentItem != null && searchResults.Contains(x.ParentItem)).ToList();
            }

            return searchResults;
        }

        internal void ShowHiddenResults()
        {
            UpdateFilteredSearchResults(true);
        }

        public List<SearchResultVM> SearchResultsFiltered
        {
            get => searchResultsFiltered;
            set
            {
                if (searchResultsFiltered != value)
                {
                    searchResultsFiltered = value;
                    updateSearchResultsFilteredVisible();
                }
            }
        }

        public List<SearchResultVM> SearchResultsFilteredVisible
        {
            get => searchResultsFilteredVisible;
            private set
            {
                if (searchResultsFilteredVisible != value)
                {
                    searchResultsFilteredVisible = value;
                }
            }
        }

        public bool OverlapSkipping { get; internal set; }

        private void updateSearchResultsFilteredVisible()
        {
            // Results with IsVisible false are left out here whatever the filters say.
            SearchResultsFilteredVisible = SearchResultsFiltered.Where(x => x.IsVisible).ToList();
        }
        public override string ToString() => Caption;

        public static List<SearchSpectrum> GetDummyList()
        {
            var list = new List<SearchSpectrum>();

            var resultSimple = GetDummy();
            // Assigns AllSearchResults directly rather than through SetAllSearchResults, so no
            // filtering runs for these samples.
            resultSimple.AllSearchResults = SearchResultVM.GetDummyResultsSimple();
            list.Add(resultSimple);

            var resultMulti = GetDummy(EquidistantHelper.GetDummy2());
            resultMulti.AllSearchResults = SearchResultVM.GetDummyResultsMulti();
            list.Add(resultMulti);

            return list;
        }

        public static SearchSpectrum GetDummy(EquidistantRamanSpectrum aData = null)
        {
            if (aData == null)
                aData = EquidistantHelper.GetDummy();

            var aspec = EquidistantHelper.CreateArbitrarySpacedRamanSpectrum(aData);

            return new SearchSpectrum(DatabaseSearchOptionsVM.GetDummy(), aspec);
        }
    }
}
