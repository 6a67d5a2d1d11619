/*
 * Search view model filled with the spectra view model from SearchSpectra.GetDummy().
 */
namespace ElvoTra.TrueMatch
{
    public class DummyDatabaseSearchVM : DatabaseSearchVM
    {
        public DummyDatabaseSearchVM()
        {
            var searchSpectra = SearchSpectra.GetDummy();

            SearchSpectraVM = searchSpectra.VM;
        }
    }
}
