/*
 * Manages the list of searched spectra and their results: the spectrum list, a sorted copy for
 * display, the selected spectrum and the selected result inside it. Each selection change raises a
 * property notification and a plain C# event, so both bindings and code can react. The index
 * properties translate the selection into positions in the sorted list and in the selected
 * spectrum's results. WeightsToSingleValueConverter lets XAML pick one spectrum's weight out of a
 * float array by that spectrum's position. HideResult only forwards to OnHideResult subscribers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// Multi-binding converter: values[0] must be a SearchSpectrumVM and values[1] a float array
    /// indexed by that spectrum's position in SearchSpectrumVMList.
    /// </summary>
    public class WeightsToSingleValueConverter : MarkupExtension, IMultiValueConverter
    {
        /// <summary>
        /// Static, so the first instance ProvideValue creates is returned for every later XAML use
        /// of the extension.
        /// </summary>
        static object instance;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (instance == null)
                instance = Activator.CreateInstance(GetType());
            return instance;
        }

        /// <summary>
        /// Returns 0.0 when the weights are null or unset, or when the spectrum is not in the list
        /// (index -1). Example: index 1 with weights {40.5f, 60.7f} gives 60.7 as a double.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[1] == null)
                return 0.0;
            if (values[1] == DependencyProperty.UnsetValue)
                return 0.0;
            var searchSpectrumVM = (SearchSpectrumVM)values[0];
            if (searchSpectrumVM.SearchSpectrumIndex < 0)
                return 0.0;
            return (double)((float[])values[1])[searchSpectrumVM.SearchSpectrumIndex];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings work with this converter; any attempt to write back throws.
            throw new Exception();
        }
    }
    
    public class SearchSpectraVM : VMBase
    {
        public SearchSpectraVM()
        {
        }

        public ActionCommand<SearchSpectrumVM> DeleteSearchSpectrumCommand { get; set; }
        public ActionCommand Start2ComponentSearchCommand { get; set; }
        public ActionCommand Start3ComponentSearchCommand { get; set; }
        public bool ShowStartComponentSearchContextMenu { get; set; }


        public bool HasMultipleUserData
        {
            get => SearchSpectrumVMList.Count > 1;
        }

        private List<SearchSpectrumVM> searchSpectrumVMList = new List<SearchSpectrumVM>();

        public List<SearchSpectrumVM> SearchSpectrumVMList
        {
            get => searchSpectrumVMList;
            set
            {
                if (searchSpectrumVMList != value)
                {
                    searchSpectrumVMList = value;
                    PropChanged(nameof(SearchSpectrumVMList));
                    // NumSearchSpectra is refreshed only when a different list is assigned, not
                    // when items are added to the current list; a null list counts as zero.
                    if (SearchSpectrumVMList != null)
                        NumSearchSpectra = SearchSpectrumVMList.Count;
                    else
                        NumSearchSpectra = 0;
                }
            }
        }

        public event Action OnSelectedSearchSpectrumVMChanged;

        private SearchSpectrumVM selectedSearchSpectrumVM;

        public SearchSpectrumVM SelectedSearchSpectrumVM
        {
            get => selectedSearchSpectrumVM;
            set
            {
                if (selectedSearchSpectrumVM != value)
                {
                    selectedSearchSpectrumVM = value;
                    PropChanged(nameof(SelectedSearchSpectrumVM));
                    OnSelectedSearchSpectrumVMChanged?.Invoke();
                }
            }
        }

        private List<SearchSpectrumVM> searchSpectrumVMListSorted;

        public List<SearchSpectrumVM> SearchSpectrumVMListSorted
        {
            get => searchSpectrumVMListSorted;
            set
            {
                if (searchSpectrumVMListSorted != value)
                {
                    searchSpectrumVMListSorted = value;
                    PropChanged(nameof(SearchSpectrumVMListSorted));
                }
            }
        }

        /// <summary>
        /// Returns -1 when either value is null or the selected spectrum is not in the sorted list;
        /// the view uses this index to find the matching inner ListBox.
        /// </summary>
        public int SelectedCombinedSearchResultIndexSorted
        {
            get
            {
                if (SearchSpectrumVMListSorted != null && SelectedSearchSpectrumVM != null)
                    return SearchSpectrumVMListSorted.IndexOf(SelectedSearchSpectrumVM);
                return -1;
            }
        }

        public int SelectedSearchResultIndex
        {
            get
            {
                if (SelectedSearchSpectrumVM == null || SelectedSearchSpectrumVM.SearchResults == null || SelectedSearchResult == null)
                    return -1;
                return SelectedSearchSpectrumVM.SearchResults.IndexOf(SelectedSearchResult);
            }
            set
            {
                if (SelectedSearchSpectrumVM == null || SelectedSearchSpectrumVM.SearchResults == null)
                    return;
                // Clamps to the last result: a value of 5 with 3 results selects index 2. An empty
                // result list gives Count - 1 = -1, and so does a value of -1; both clear the
                // selection.
                int index = Math.Min(value, SelectedSearchSpectrumVM.SearchResults.Count - 1);
                if (index == -1)
                {
                    DeselectSearchResult();
                    return;
                }
                SelectedSearchResult = SelectedSearchSpectrumVM.SearchResults[index];
            }
        }

        public event Action OnSelectedSearchResultChanged;
        private SearchResultVM selectedSearchResult = null;

        public SearchResultVM SelectedSearchResult
        {
            get => selectedSearchResult;
            set
            {
                if (selectedSearchResult != value)
                {
                    // A null value is swapped for the current one, so the setter cannot clear the
                    // selection; it still re-raises the notification and the event.
                    // DeselectSearchResult is the way to clear it.
                    if (value == null)
                        value = selectedSearchResult;
                    selectedSearchResult = value;
                    PropChanged(nameof(SelectedSearchResult));
                    OnSelectedSearchResultChanged?.Invoke();
                }
            }
        }
        
        /// <summary>
        /// Writes the field directly to get past the setter's null guard, then notifies and raises
        /// the event just like a normal change.
        /// </summary>
        internal void DeselectSearchResult()
        {
            selectedSearchResult = null;
            Changed(nameof(SelectedSearchResult));
            OnSelectedSearchResultChanged?.Invoke();
        }

        private string lastSearchInfoString;

        public string LastSearchInfoString
        {
            get => lastSearchInfoString;
            set
            {
                if(lastSearchInfoString != value)
                {
                    lastSearchInfoString = value;
                    PropChanged(nameof(LastSearchInfoString));
                }
            }
        }

        public SearchInformation LastSearchInfo { get; set; }

        private int numSearchSpectra = 0;

        public int NumSearchSpectra 
        {
            get => numSearchSpectra;
            set
            {
                if (numSearchSpectra != value)
                {
                    numSearchSpectra = value;
                    PropChanged(nameof(NumSearchSpectra));
                }
            }
        }

        public event Action<SearchResultVM, SearchSpectrumVM> OnHideResult;

        /// <summary>
        /// Has no effect on the lists by itself; hiding happens only in whatever handlers subscribe
        /// to OnHideResult.
        /// </summary>
        public void HideResult(SearchResultVM aSearchResultVM, SearchSpectrumVM aSearchSpectrumVM)
        {
            OnHideResult?.Invoke(aSearchResultVM, aSearchSpectrumVM);
        }

        public PreviousNextSelecterVM PreviousNextVM { get; set; } = new PreviousNextSelecterVM();
        public DatabaseSearchOptionsVM DatabaseSearchOptionsVM { get; set; } = new DatabaseSearchOptionsVM(new DefaultApplicationOptionsConfiguration());
    }

    /// <summary>
    /// Built from SearchSpectra.GetDummy sample data. The sorted list holds the same VMs as the
    /// sample list, and the first spectrum is selected.
    /// </summary>
    public class DummySearchSpectraVM : SearchSpectraVM
    {
        public DummySearchSpectraVM()
        {
            SearchSpectrumVMListSorted = new List<SearchSpectrumVM>();
            var spectra = SearchSpectra.GetDummy();
            SearchSpectrumVMListSorted.AddRange(spectra.VM.SearchSpectrumVMList);
            SelectedSearchSpectrumVM = spectra.VM.SearchSpectrumVMList[0];
            // Requires the sample's first spectrum to have at least one result; these two weights
            // are what WeightsToSingleValueConverter reads.
            SelectedSearchSpectrumVM.SearchResults[0].DemixingWeights = new[] { 40.5f, 60.7f };
            // The result is selected on the sample's own VM, not on this instance.
            spectra.VM.SelectedSearchResult = SelectedSearchSpectrumVM.SearchResults[0];
        }
    }
}
