/*
 * Groups search information, algorithm results and an info string, and removes one search spectrum
 * by index from all three lists.
 */
using System;

namespace ElvoTra.TrueMatch;

public record CombinedSearchResult(SearchInformation SearchInfo, SearchAlgorithmResult AlgorithmResult, String InfoString)
{
    internal void RemoveSearchSpectrumAt(Int32 aIndexToRemove)
    {
        // Removing the same index from each list keeps results and spectra aligned by position.
        AlgorithmResult.ResultLists.RemoveAt(aIndexToRemove);
        SearchInfo.SearchSpectrumListEqui.RemoveAt(aIndexToRemove);
        SearchInfo.OriginalSpectra.RemoveAt(aIndexToRemove);
    }
}
