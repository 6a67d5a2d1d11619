/*
 * Keeps a list of SearchSpectrum models and their SearchSpectraVM in step. Construction wires the
 * VM, its PreviousNextSelecter and the search option events, then builds one SearchSpectrumVM per
 * spectrum. New search results, relevant option changes and deletions all end in
 * filterResultsAndSetSorted, which refilters each spectrum, refreshes its VM and rebuilds the
 * sorted list. Hiding a result only refilters the owning spectrum and refreshes the VMs. The
 * spectrum selection is held both in SelectedSearchSpectrumOrNull and in
 * VM.SelectedSearchSpectrumVM, and each side updates the other; the inequality check in the setter
 * ends that round trip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    /// <summary>
    /// A helper class for collections of SearchSpectrum. Includes view model etc.
    /// </summary>
    public class SearchSpectra
    {
        /// <summary>
        /// Backing field for the selected model spectrum; null when nothing is selected.
        /// </summary>
        private SearchSpectrum selectedSearchSpectrumOrNull;

        /// <summary>
        /// The given list itself is stored, so deleteSpectrum later removes items from the caller's
        /// list.
        /// </summary>
        public SearchSpectra(List<SearchSpectrum> aSearchSpectrumList, DatabaseSearchOptionsVM aSearchOptionsVM)
        {
            SearchSpectrumList = aSearchSpectrumList ?? throw new ArgumentNullException();
            MarkedResultsHelper = new MarkedResultsHelper(this);

            // createVM must run first, because createSearchSpectrumVMs fills the lists of the VM
            // it returns.
            VM = createVM(aSearchOptionsVM);
            createSearchSpectrumVMs();
        }

        /// <summary>
        /// Creates an empty list of SearchSpectra
        /// </summary>
        public SearchSpectra(DatabaseSearchOptionsVM aSearchOptionsVM)
        {
            SearchSpectrumList = new List<SearchSpectrum>();
            MarkedResultsHelper = new MarkedResultsHelper(this);

            VM = createVM(aSearchOptionsVM);
            createSearchSpectrumVMs();
        }

        public SearchSpectraVM VM { get; private set; }

        /// <summary>
        /// Subscribes this instance to the VM's selection and hide events and to the options'
        /// change event; a null aSearchOptionsVM fails at that subscription. The delete command is
        /// enabled only for a non-null spectrum.
        /// </summary>
        private SearchSpectraVM createVM(DatabaseSearchOptionsVM aSearchOptionsVM)
        {
            var result = new SearchSpectraVM()
            {
                DatabaseSearchOptionsVM = aSearchOptionsVM
            };
            var previousNextSelecter = new PreviousNextSelecter(result);
            result.PreviousNextVM = previousNextSelecter.VM;

            result.OnSelectedSearchSpectrumVMChanged += vm_OnSelectedSearchSpectrumVMChanged;
            result.OnSelectedSearchResultChanged += vm_OnSelectedSearchResultChanged;

            aSearchOptionsVM.OnOptionsChangedNullOnDefault += databaseSearchOptionsVM_OnOptionsChanged;

            result.OnHideResult += HideResult;

            result.DeleteSearchSpectrumCommand = new ActionCommand<SearchSpectrumVM>(p => deleteSpectrumAskUser(p), p => p != null);
            return result;
        }

        private void vm_OnSelectedSearchResultChanged()
        {
            updateSearchResultSelection();
        }

        /// <summary>
        /// Mirrors a selection made on the VM side into the model property. The setter then looks
        /// up the same VM again, so the loop stops at its equality check.
        /// </summary>
        private void vm_OnSelectedSearchSpectrumVMChanged()
        {
            SelectedSearchSpectrumOrNull = VM.SelectedSearchSpectrumVM?.SearchSpectrum;
            OnSelectedResultOrSelectedSearchSpectrumChanged?.Invoke();
        }

        /// <summary>
        /// The selection is cleared before the list is replaced and then set to the first new VM,
        /// so it never refers to a VM from the previous list.
        /// </summary>
        private void createSearchSpectrumVMs()
        {
            VM.SelectedSearchSpectrumVM = null;
            VM.SearchSpectrumVMList = SearchSpectrumList.Select(x => new SearchSpectrumVM(VM, x)).ToList();
            VM.SelectedSearchSpectrumVM = VM.SearchSpectrumVMList?.FirstOrNull();
            VM.Changed(nameof(VM.HasMultipleUserData));
            filterResultsAndSetSorted();
        }

        /// <summary>
        /// Sets the search spectra and clears the search results
        /// </summary>
        /// <param name="aSearchSpectrumList"></param>
        public void SetSearchSpectra(List<SearchSpectrum> aSearchSpectrumList)
        {
            // Results are cleared while the old list is still in place, so the reset loop and the
            // refilter run over the old spectra and VMs before they are swapped out.
            SetSearchResults(null);
            SearchSpectrumList = aSearchSpectrumList ?? throw new ArgumentNullException();
                   // Through the setter, this also clears the VM selection and the selected
                   // result.
                   SelectedSearchSpectrumOrNull = null;

            createSearchSpectrumVMs();

            OnSearchSpectraChanged?.Invoke();
        }

        /// <summary>
        /// The search spectrum.
        /// </summary>
        public List<SearchSpectrum> SearchSpectrumList { get; private set; }

        public event Action OnSelectedSearchSpectrumChanged;

        /// <summary>
        /// Sets or Gets SelectedSearchSpectrumOrNull
        /// </summary>
        public SearchSpectrum SelectedSearchSpectrumOrNull
        {
            get { return selectedSearchSpectrumOrNull; }
            set
            {
                // This guard stops the model and VM selection handlers from calling each other
                // without end.
                if (selectedSearchSpectrumOrNull != value)
                {
                    selectedSearchSpectrumOrNull = value;

                    // Subscribers run before the VM selection and the selected result follow the
                    // new value.
                    OnSelectedSearchSpectrumChanged?.Invoke();

                    if (SelectedSearchSpectrumOrNull == null)
                    {
                        VM.SelectedSearchSpectrumVM = null;
                    }
                    else
                    {
                        // The VM wrapping the new spectrum is found by reference.
                        VM.SelectedSearchSpectrumVM = VM.SearchSpectrumVMList.SingleOrNull(x => x.SearchSpectrum == SelectedSearchSpectrumOrNull);
                    }

                    selectSearchResultForNewSearchSpectrumSelection();
                }
            }
        }

        /// <summary>
        /// Keeps the current result when it is among the new spectrum's visible filtered results,
        /// otherwise picks the first of them. With no spectrum or no visible results, the result is
        /// deselected.
        /// </summary>
        private void selectSearchResultForNewSearchSpectrumSelection()
        {
            if (SelectedSearchSpectrumOrNull != null && SelectedSearchSpectrumOrNull.SearchResultsFilteredVisible != null && SelectedSearchSpectrumOrNull.SearchResultsFilteredVisible.Count > 0)
            {
                if (VM.SelectedSearchResult != null)
                {
                    if (!SelectedSearchSpectrumOrNull.SearchResultsFilteredVisible.Contains(VM.SelectedSearchResult))
                    {
                        VM.SelectedSearchResult = SelectedSearchSpectrumOrNull.SearchResultsFilteredVisible[0];
                    }
                }
                else
                {
                    VM.SelectedSearchResult = SelectedSearchSpectrumOrNull.SearchResultsFilteredVisible[0];
                }
            }
            else
            {
                VM.DeselectSearchResult();
            }
        }


        public CombinedSearchResult LastResult { get; private set; }

        /// <summary>
        /// Sets search results and corresponding search info from search dialog
        /// </summary>
        /// <param name="aSearchResult"></param>
        public void SetSearchResults(CombinedSearchResult aSearchResult)
        {
            VM.DeselectSearchResult();
            LastResult = aSearchResult;

            // ResultLists is read by position, so the i-th list must belong to the i-th search
            // spectrum. A null argument clears every spectrum's results with no warning.
            for (int i = 0; i < SearchSpectrumList.Count; i++)
            {
                if (aSearchResult != null)
        {
                    var res = aSearchResult.AlgorithmResult;
                    var list = res.ResultLists[i];
                    var currentNumResults = list.Count;
                    var numberDatabaseSpectra = res.NumDatabaseSpectra;
                    var allowedMaximumResults = aSearchResult.SearchInfo.NumberOfResults;
                    // Warns when fewer results came back than were requested and than the database
                    // holds, except for demix and self searches. For example, 12 of 20 requested
                    // from 500 spectra warns, while 12 from a database of 12 spectra does not.
                    var warning = !SearchKindHelper.IsDemixOrSelf(aSearchResult.SearchInfo.SearchKind) && currentNumResults < allowedMaximumResults && currentNumResults < numberDatabaseSpectra;
                    SearchSpectrumList[i].SetAllSearchResults(list,warning);
            }
                else
                {
                    SearchSpectrumList[i].SetAllSearchResults(null, false);
        }
            }

            // Null-conditional, so clearing the results also clears the shown info.
            VM.LastSearchInfoString = LastResult?.InfoString;
            VM.LastSearchInfo = LastResult?.SearchInfo;

            // Sorting must follow the refilter; the first sorted spectrum and its first result
            // then become the selection.
            filterResultsAndSetSorted();
            selectFirstOrBestSearchSpectrumAndResult();
        }

        /// <summary>
        /// Helper class for marked search results
        /// </summary>
        public MarkedResultsHelper MarkedResultsHelper { get; private set; }

        public SearchResultVM SelectedSearchResult
        {
            get { return VM.SelectedSearchResult; }
        }

        /// <summary>
        /// Hides the result together with its parent and all of the parent's sub items, or all of
        /// its own sub items when it is a top-level result, so a whole result group disappears at
        /// once. The sorted order is not rebuilt.
        /// </summary>
        public void HideResult(SearchResultVM aSearchResult, SearchSpectrumVM aEntry)
        {
            int selectedIndex = VM.SelectedSearchResultIndex;
            aSearchResult.IsVisible = false;
            SearchResultVM parent = null;
            if (aSearchResult.ParentItem != null)
            {
                aSearchResult.ParentItem.IsVisible = false;
                parent = aSearchResult.ParentItem;
            }
            else
            {
                parent = aSearchResult;
            }

            if (parent != null)
            {
                parent.SubItems.ForEach(x => x.IsVisible = false);
            }

            aEntry.SearchSpectrum.UpdateFilteredSearchResults(false);
            resultVisibilityChanged();
            // The index read before hiding is assigned back once the lists are refreshed, which
            // ties the selection to the same position instead of to the hidden item.
            VM.SelectedSearchResultIndex = selectedIndex;
        }

        /// <summary>
        /// For the main search results it is cleared if the user switches the search spectrum.
        /// For local search in compare view it is kept.
        /// </summary>
        public void DeselectSearchResult()
        {
            VM.DeselectSearchResult();
        }

        /// <summary>
        /// Order matters: the models are refiltered first, the VMs then reread their results, and
        /// only then is the sorted list built from those VM results.
        /// </summary>
        private void filterResultsAndSetSorted()
        {
            foreach (var entryVM in VM.SearchSpectrumVMList)
            {
                entryVM.SearchSpectrum.UpdateFilteredSearchResults(false);
            }

            updateAllResultsInSearchSpectrumVMs();
            VM.SearchSpectrumVMListSorted = getHQISortedVMListIfWanted(VM.SearchSpectrumVMList, VM.LastSearchInfo, VM.DatabaseSearchOptionsVM);
            updatePreviousNextMaterialVisibility();
        }

        private void updatePreviousNextMaterialVisibility()
        {
            // The material buttons are shown only in the two modes that group spectra by material.
            bool result = VM.DatabaseSearchOptionsVM.SortSearchSpectraMode.Value == SortSearchSpectraKind.SortByMaterial || VM.DatabaseSearchOptionsVM.SortSearchSpectraMode.Value == SortSearchSpectraKind.SortByHQIAndMaterial;
            VM.PreviousNextVM.ShowPreviousNextMaterialButtons = result;
        }

        /// <summary>
        /// Returns a copy of the VM list. The copy keeps the original order when any VM lacks a
        /// result list, when no search has run, or when sorting is off.
        /// </summary>
        private static List<SearchSpectrumVM> getHQISortedVMListIfWanted(List<SearchSpectrumVM> aSearchSpectrumVMList, SearchInformation aLastSearchInfo, DatabaseSearchOptionsVM aSearchOptionsVM)
        {
            var result = aSearchSpectrumVMList.ToList();
            if (result.Any(x => x.SearchResults == null))
            {
                return result;
            }

            if (aLastSearchInfo != null && aSearchOptionsVM.SortSearchSpectraMode.Value != SortSearchSpectraKind.NoSort)
            {
                if (aLastSearchInfo.SearchKind != SearchKind.Self)
                {
                    // Spectra with results are ordered by their top result's BetterHQI, highest
                    // first.
                    var sortedByHQI = result.Where(x => x.HasSearchResults).OrderByDescending(x => x.SearchResults[0].BetterHQI);
                    if (aSearchOptionsVM.SortSearchSpectraMode.Value == SortSearchSpectraKind.SortByHQI)
                    {
                        result = sortedByHQI.ToList();
                    }
                    else if (aSearchOptionsVM.SortSearchSpectraMode.Value == SortSearchSpectraKind.SortByMaterial)
                    {
                        // GroupBy keeps the HQI order inside each group. SortByMaterial then
                        // orders the groups by name, while SortByHQIAndMaterial keeps each group
                        // at the position of its best spectrum. For example, A(X, 90), B(Y, 85)
                        // and C(X, 80) give A, B, C by HQI, and A, C, B in both material modes.
                        result = sortedByHQI.GroupBy(x => PreviousNextSelecter.GetMaterialNameOfSearchSpectrum(x)).OrderBy(ob => ob.Key).SelectMany(x => x).ToList();
                    }
                    else if (aSearchOptionsVM.SortSearchSpectraMode.Value == SortSearchSpectraKind.SortByHQIAndMaterial)
                    {
                        result = sortedByHQI.GroupBy(x => PreviousNextSelecter.GetMaterialNameOfSearchSpectrum(x)).SelectMany(x => x).ToList();
                    }
                }
                else
                {
                    // A self search ranks each spectrum by the sum of BetterHQI over all its
                    // results.
                    result = result.Where(x => x.HasSearchResults).OrderByDescending(x => x.SearchResults.Sum(s => s.BetterHQI)).ToList();
                }

                // Spectra left out for lacking results are appended in their original order, so
                // the sorted list still holds every spectrum.
                foreach (var spectrum in aSearchSpectrumVMList)
                {
                    if (!result.Contains(spectrum))
                    {
                        result.Add(spectrum);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// With no argument, every spectrum's results take their IsSelected flag from
        /// VM.SelectedSearchResult. If the selected result belongs to a spectrum other than the
        /// selected one, that spectrum becomes selected.
        /// </summary>
        private void updateSearchResultSelection(SearchSpectrumVM aSearchSpectrumVMOrNull = null)
        {
            foreach (SearchSpectrumVM aSpectrumVM in VM.SearchSpectrumVMList)
            {
                if (aSpectrumVM.SearchResults != null)
                {
                    if (aSearchSpectrumVMOrNull == null || aSpectrumVM == aSearchSpectrumVMOrNull)
                    {
                        foreach (SearchResultVM res in aSpectrumVM.SearchResults)
                        {
                            res.IsSelected = VM.SelectedSearchResult == res;
                            if (res.IsSelected && VM.SelectedSearchSpectrumVM != aSpectrumVM)
                            {
                                SelectedSearchSpectrumOrNull = SearchSpectrumList.First(x => aSpectrumVM.SearchSpectrum == x);
                            }
                        }
                    }
                }
            }

            OnSelectedResultOrSelectedSearchSpectrumChanged?.Invoke();
        }

        /// <summary>
        /// Only changes to minimum HQI, minimum overlap, sort mode or the caption filter trigger a
        /// refilter and resort.
        /// </summary>
        private void databaseSearchOptionsVM_OnOptionsChanged(Parameter aParameter)
        {
            if (aParameter == VM.DatabaseSearchOptionsVM.MinimumHQI || aParameter == VM.DatabaseSearchOptionsVM.MinimumOverlap
                || aParameter == VM.DatabaseSearchOptionsVM.SortSearchSpectraMode
                || aParameter == VM.DatabaseSearchOptionsVM.SearchResultFilterCaptionText)
            {
                filterResultsAndSetSorted();
            }
        }

        private void updateAllResultsInSearchSpectrumVMs()
        {
            foreach (var entry in VM.SearchSpectrumVMList)
            {
                entry.UpdateSearchResults();
            }
        }

        private void selectFirstOrBestSearchSpectrumAndResult()
        {
            if (VM.SearchSpectrumVMListSorted != null && VM.SearchSpectrumVMListSorted.Count > 0)
            {
                VM.SelectedSearchSpectrumVM = VM.SearchSpectrumVMListSorted[0];
                if (VM.SelectedSearchSpectrumVM.SearchResults != null && VM.SelectedSearchSpectrumVM.SearchResults.Count > 0)
                {
                    VM.SelectedSearchResult = VM.SelectedSearchSpectrumVM.SearchResults[0];
                }
            }
        }

        public event Action OnSelectedResultOrSelectedSearchSpectrumChanged;

        public event Action OnSearchSpectraChanged;

        private void resultVisibilityChanged()
        {
            updateAllResultsInSearchSpectrumVMs();
        }

        /// <summary>
        /// The warning prefix appears for demix or self searches because deleteSpectrum drops all
        /// their results. Answering No or Cancel leaves everything unchanged.
        /// </summary>
        private void deleteSpectrumAskUser(SearchSpectrumVM aSearchSpectrumVMToDelete)
        {
            Logger.LogWithCall("Deleting UserData: " + aSearchSpectrumVMToDelete.Caption);

            bool containsResults = LastResult != null && SearchKindHelper.IsDemixOrSelf(LastResult.SearchInfo.SearchKind);

            if (DialogHelper.ShowYesNo((containsResults ? "This will delete all search results.\n\n" : "") + "Really delete User Spectrum \"" + aSearchSpectrumVMToDelete.Caption + "\" ?").IsNoOrCancel())
            {
                return;
            }

            deleteSpectrum(aSearchSpectrumVMToDelete.SearchSpectrum);
        }

        /// <summary>
        /// Delete spectrum form list of spectra.
        /// </summary>
        public void deleteSpectrum(params SearchSpectrum[] aSearchSpectraToDelete)
        {
            VM.DeselectSearchResult();

            foreach (SearchSpectrum searchSpectrumToDelete in aSearchSpectraToDelete)
            {
                // Each removal shifts the later spectra down one position, so their results'
                // SearchSpectrumIndex is decremented; deleting index 1 of four moves spectra 2 and
                // 3 to positions 1 and 2. LastResult drops the entry at the same index.
                int oldIndex = SearchSpectrumList.IndexOf(searchSpectrumToDelete);
                SearchSpectrumList.Remove(searchSpectrumToDelete);
                for (int i = oldIndex; i < SearchSpectrumList.Count; i++)
                {
                    var searchSpectrum = SearchSpectrumList[i];
                    if (searchSpectrum.AllSearchResults != null)
                    {
                        searchSpectrum.AllSearchResults.ForEach(x => x.SearchSpectrumIndex--);
                    }
                }

                LastResult?.RemoveSearchSpectrumAt(oldIndex);
            }

            // Demix and self results are discarded entirely rather than adjusted per spectrum.
            if (LastResult != null && SearchKindHelper.IsDemixOrSelf(LastResult.SearchInfo.SearchKind))
            {
                LastResult = null;
                SearchSpectrumList.ForEach(x => x.SetAllSearchResults(null, false));
            }

            // VMs are matched to the deleted models by reference, and the selection is cleared
            // before they are removed.
            var toDelete = VM.SearchSpectrumVMList.Where(x => aSearchSpectraToDelete.Any(y => x.SearchSpectrum == y)).ToList();
            VM.SelectedSearchSpectrumVM = null;

            for (int i = 0; i < toDelete.Count; i++)
            {
                var userEntryVM = toDelete[i];
                VM.SearchSpectrumVMList.Remove(userEntryVM);
            }

            VM.SearchSpectrumVMList = VM.SearchSpectrumVMList.ToList(); //update bindings

            filterResultsAndSetSorted();

            VM.Changed(nameof(VM.HasMultipleUserData));
            // Selection restarts at the first spectrum of the rebuilt sorted order.
            VM.SelectedSearchSpectrumVM = VM.SearchSpectrumVMListSorted?.FirstOrNull();

            OnSearchSpectraChanged?.Invoke();
        }

        /// <summary>
        /// Returns null when nothing is selected or the selected spectrum has no metadata. Values
        /// are formatted with the invariant culture, so the strings do not depend on the user's
        /// locale.
        /// </summary>
        public List<MetaDataString> GetMetaDataFromSelectedUserSpectrum()
        {
            List<MetaDataString> result = null;
            if (SelectedSearchSpectrumOrNull != null)
            {
                var metaData = SelectedSearchSpectrumOrNull.OriginalSpectrumArbitrarySpaced.MetaData;
                if (metaData != null)
                {
                    result = metaData.Select(x => new MetaDataString(x.Key, Convert.ToString(x.Value, CultureInfo.InvariantCulture))).ToList();
                }
            }

            return result;
        }

        /// <summary>
        /// Builds an instance from a dummy spectrum list and dummy search options.
        /// </summary>
        internal static SearchSpectra GetDummy()
        {
            return new SearchSpectra(SearchSpectrum.GetDummyList(), DatabaseSearchOptionsVM.GetDummy());
        }
    }
}
