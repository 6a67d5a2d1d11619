/*
 * Collects a search run's outcome: one result list and one counter of rejected database spectra
 * for each search spectrum, plus the number of database spectra searched.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.TrueMatch
{
    public class SearchAlgorithmResult
    {
        public SearchAlgorithmResult(int aNumDatabaseSpectra, int aResultListCount)
        {
            ResultLists = Enumerable.Range(0, aResultListCount).Select(_ => new List<SearchResultVM>()).ToList();
            NumNotAllowedBecauseOfOverlap = Enumerable.Range(0, aResultListCount).Select(_ => 0).ToArray();
            NumDatabaseSpectra = aNumDatabaseSpectra;
        }

        public List<List<SearchResultVM>> ResultLists { get; private set; }

        public int[] NumNotAllowedBecauseOfOverlap { get; private set; }
        public int NumDatabaseSpectra { get; private set; }

        /// <summary>
        /// True when some counter equals the database count. Example: with 50 database spectra, a
        /// counter of 50 means none of them overlapped enough for that search spectrum.
        /// </summary>
        public bool AtLeastOneSpectrumHasNoOverlap => NumNotAllowedBecauseOfOverlap.Any(x => x == NumDatabaseSpectra);
    }
}
