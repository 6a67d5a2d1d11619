/*
 * Collects the search results the user has marked across all search spectra, and falls back to the
 * currently selected result when none are marked. Everything is read through the SearchSpectra
 * passed in at construction. Each property access builds new lists, so nothing is cached between
 * calls. Only results in a spectrum's filtered, visible list count as marked.
 */
using System.Collections.Generic;

namespace ElvoTra.TrueMatch
{
    public class MarkedResultsHelper
    {
        private readonly SearchSpectra searchSpectra;

        public MarkedResultsHelper(SearchSpectra aSearchSpectra)
        {
            searchSpectra = aSearchSpectra;
        }

        /// <summary>
        /// Returns the marked results as one flat list. If there are none and both a selected
        /// spectrum and a selected result exist, the list holds just that selected result;
        /// otherwise an empty list comes back, never null.
        /// </summary>
        public List<SearchResultVM> MarkedOrSelectedResults
        {
            get
            {
                var lOrderedMarkedResults = MarkedResults;
                if (lOrderedMarkedResults.Count == 0 && searchSpectra.SelectedSearchSpectrumOrNull != null && searchSpectra.SelectedSearchResult != null)
                {
                    lOrderedMarkedResults.Add(searchSpectra.SelectedSearchResult);
                }
                return lOrderedMarkedResults;
            }
        }

        /// <summary>
        /// Returns one inner list per search spectrum in SearchSpectrumList order, so index i
        /// belongs to spectrum i. Example: three spectra with marks only on the second give [[],
        /// [r1, r2], []]. With no marks anywhere, the selected result goes under its spectrum's
        /// index. With no selection either, the result is null rather than a set of empty lists.
        /// </summary>
        public List<List<SearchResultVM>> MarkedOrSelectedResultsByUserData
        {
            get
            {
                var results = new List<List<SearchResultVM>>();
                var atleastOneResultIsMarked = false;
                foreach (var ss in searchSpectra.SearchSpectrumList)
                {
                    var resultsForSpectrum = new List<SearchResultVM>();
                    if (ss.SearchResultsFilteredVisible != null)
                    {
                        foreach (var result in ss.SearchResultsFilteredVisible)
                        {
                            if (result != null && result.IsMarked)
                            {
                                resultsForSpectrum.Add(result);
                                atleastOneResultIsMarked = true;
                            }
                        }
                    }
                    results.Add(resultsForSpectrum);
                }
                if (!atleastOneResultIsMarked)
                {
                    if (searchSpectra.SelectedSearchSpectrumOrNull != null && searchSpectra.SelectedSearchResult != null)
                    {
                        var index = searchSpectra.SearchSpectrumList.IndexOf(searchSpectra.SelectedSearchSpectrumOrNull);
                        results[index].Add(searchSpectra.SelectedSearchResult);
                    }
                    else return null;
                }

                return results;
            }
        }

        /// <summary>
        /// The same scan as the grouped property, but flattened. Nulls and unmarked results are
        /// skipped, and spectra whose visible list is null add nothing.
        /// </summary>
        public List<SearchResultVM> MarkedResults
        {
            get
            {
                var markedResults = new List<SearchResultVM>();
                foreach (var ss in searchSpectra.SearchSpectrumList)
                {
                    if (ss.SearchResultsFilteredVisible != null)
                    {
                        foreach (var result in ss.SearchResultsFilteredVisible)
                        {
                            if (result != null && result.IsMarked) markedResults.Add(result);
                        }
                    }
                }
                return markedResults;
            }
        }
    }
}
