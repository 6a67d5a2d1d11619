/*
 * Declares a search algorithm that runs a search from parameters and builds comparison spectra for
 * one result.
 */
namespace ElvoTra.TrueMatch
{
    public interface ISearchAlgorithm
    {
        SearchAlgorithmResult CalculateSearch(SearchAlgorithmParams aParams);

        ComparisonResult GetComparisonSpectraOrNull(IDatabaseSpectraProvider aDatabaseSpectrumProvider, SearchInformation aSearchInfo, SearchResultVM aSearchResult);
    }
}
