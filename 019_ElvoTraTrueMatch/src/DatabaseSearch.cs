/*
 * Runs database searches for the loaded search spectra and keeps the spectrum viewer in step with
 * the current selection. The constructor wires events from the database manager, the search
 * spectra and the options view model into handlers and builds the view model. Dispose detaches
 * most of those handlers. A search runs CalculateSearch inside a progress dialog: the spectra are
 * preprocessed, through the instance cache except for self searches, then handed to
 * SearchAlgorithmStarter, and the result is stored on the search spectra. The preprocessing cache
 * is cleared whenever the search spectra or the preprocessing options change. Drawing happens only
 * between Activate and Deactivate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Licensing;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public class DatabaseSearch : IDisposable
    {
        /// <summary>
        /// Set by Activate and cleared by Deactivate; while false, ShowCurrentSpectra returns at
        /// once, so event-driven redraws are skipped.
        /// </summary>
        private bool isActive;

        private readonly DatabaseManager databaseManager;
        private readonly SearchSpectra searchSpectra;
        private readonly IDatabaseSpectraProvider databaseSpectraProvider;
        /// <summary>
        /// Holds preprocessed search spectra for non-self searches; cleared when the search spectra
        /// change, when a preprocessing option changes and on Dispose.
        /// </summary>
        private readonly PreprocessingCache preprocessingCache;

        public DatabaseSearch(DatabaseManager aDatabaseManager, SearchSpectra aSearchSpectra)
        {         
            databaseManager = aDatabaseManager;
            databaseManager.OnDatabasesLoaded += updateAnyDatabaseHasLoadError;

            preprocessingCache = new PreprocessingCache();

            databaseSpectraProvider = databaseManager.DatabaseSpectraProvider;

            searchSpectra = aSearchSpectra;
            searchSpectra.OnSelectedResultOrSelectedSearchSpectrumChanged += searchSpectra_OnSelectionResultOrSelectedSearchSpectrumChanged;
            searchSpectra.OnSearchSpectraChanged += searchSpectra_OnSearchSpectraChanged;

            // VM must exist before the load-error check below, which writes to it.
            VM = createVM(aSearchSpectra.VM.DatabaseSearchOptionsVM);

            // Sets the load-error flag once now, because the subscription above only reacts to
            // later load events.
            updateAnyDatabaseHasLoadError();


        }

        public void Dispose()
        {
            VM.SearchOptionsVM.OnOptionsChangedNullOnDefault -= searchOptionsVM_OnOptionsChanged;
            searchSpectra.OnSelectedResultOrSelectedSearchSpectrumChanged -= searchSpectra_OnSelectionResultOrSelectedSearchSpectrumChanged;
            searchSpectra.OnSearchSpectraChanged -= searchSpectra_OnSearchSpectraChanged;

            preprocessingCache.ClearCache();
            databaseManager.OnDatabasesLoaded -= updateAnyDatabaseHasLoadError;
        }

        public DatabaseSearchVM VM { get; private set; }

        private void searchSpectra_OnSearchSpectraChanged()
        {
            preprocessingCache.ClearCache();
        }

        private void updateAnyDatabaseHasLoadError()
        {
            // True when any configured database has a non-blank load error; a null configuration
            // gives false.
            VM.AnyDatabaseHasLoadError = databaseManager.ConfigurationVM?.Databases.Any(x => !String.IsNullOrWhiteSpace(x.VM.LoadErrorString)) ?? false;
        }

        private DatabaseSearchVM createVM(DatabaseSearchOptionsVM aDatabaseSearchOptionsVM)
        {
            var aVM = new DatabaseSearchVM();
            aVM.IsLicensed = DatabaseManager.IsTrueMatchLicensed;
            aVM.OnShowOriginalSearchSpectrumChanged += vm_OnShowOriginalSearchSpectrumChanged;

            aVM.SearchOptionsVM = aDatabaseSearchOptionsVM;
            aVM.SearchOptionsVM.OnOptionsChangedNullOnDefault += searchOptionsVM_OnOptionsChanged;
            // The lambda reads the VM property when the mask changes, not now, so it relies on the
            // constructor having assigned VM by then.
            aVM.SearchOptionsVM.SearchMaskVM.Mask.OnMaskChanged += () => VM.SpectrumViewerVM.GraphViewerVM.UpdateMask();

            aVM.SearchSpectraVM = searchSpectra.VM;
            aVM.DatabaseSearchExportVM = createDatabaseSearchExportVM(aVM);


            // The report command stays disabled until a search has produced LastSearchInfo.
            aVM.OpenPDFReportSettingsCommand = new ActionCommand(() => ReportCreator.ShowSettingsAndCreateReport(databaseManager, searchSpectra, null), () => aVM.SearchSpectraVM.LastSearchInfo != null);
            aVM.ShowDatabaseSelectionCommand = new ActionCommand(() => databaseManager.DatabaseSelection.ShowModal());
            // The same isSearchAllowed check gates the command and is repeated inside StartSearch.
            aVM.StartSearchCommand = new ActionCommand<SearchKind>(aSearchKind => StartSearch(aSearchKind), aSearchKind => isSearchAllowed(aSearchKind));
          
            // Enabled only in developer mode and once the graph viewer has a mask view model.
            aVM.TestSearchCommand = new ActionCommand(() => TestSearchHelper.ExportAllBinary(databaseManager, aVM.SpectrumViewerVM.GraphViewerVM.MaskVM.Mask), () => DeveloperFlags.IsDevelop() && aVM.SpectrumViewerVM?.GraphViewerVM.MaskVM != null);
            return aVM;
        }

        private DatabaseSearchExportVM createDatabaseSearchExportVM(DatabaseSearchVM aVM)
        {
            // UseDisplayColumnOrder is copied from the options here, before OnSettingsChanged is
            // subscribed, so this first assignment does not write back to the options.
            var databaseSearchExportVM = new DatabaseSearchExportVM()
            {
                SaveAllResultsToASCIITableFileCommand = new ActionCommand(() => saveAllResultsToASCIITableFile(), () => aVM.SearchSpectraVM.LastSearchInfo != null && aVM.SearchSpectraVM.SearchSpectrumVMListSorted != null),
                CopyDemixesToClipboardCommand = new ActionCommand(() => copyDemixesToClipboard(), () => aVM.SearchSpectraVM != null && aVM.SearchSpectraVM.LastSearchInfo != null && aVM.SearchSpectraVM.LastSearchInfo.SearchKind == SearchKind.Demix),
                CopyOriginalToClipboardCommand = new ActionCommand(() => copyOriginalToClipboard(), () => aVM.SearchSpectraVM.LastSearchInfo != null),
                UseDisplayColumnOrder = aVM.SearchOptionsVM.UseDisplayColumnOrder.Value
            };
            databaseSearchExportVM.OnSettingsChanged += databaseSearchExportVM_OnSettingsChanged;
            return databaseSearchExportVM;
        }

        private void searchSpectra_OnSelectionResultOrSelectedSearchSpectrumChanged()
        {
            // Only a demix result can show the original search spectrum; with no last result the
            // comparison yields false.
            VM.ShowOriginalSearchSpectrumPossible = searchSpectra.LastResult?.SearchInfo.SearchKind == SearchKind.Demix;
            ShowCurrentSpectra();
        }

        private void vm_OnShowOriginalSearchSpectrumChanged()
        {
            ShowCurrentSpectra();
        }

        private void searchOptionsVM_OnOptionsChanged(Parameter aParameter)
        {
            bool anyParameterWasNull = aParameter == null;

            // Only these options affect preprocessing, so only they invalidate the cache; a null
            // parameter is treated as a change to all of them.
            if (aParameter == VM.SearchOptionsVM.BackgroundSubtractionShapeSize ||
                aParameter == VM.SearchOptionsVM.RemoveBackground ||
                aParameter == VM.SearchOptionsVM.OptimizeHQI ||
                anyParameterWasNull)
            {
                preprocessingCache.ClearCache();
                if (VM.SearchSpectraVM.SelectedSearchResult != null)
                {
                    // Drops any selected result before redrawing with the changed preprocessing.
                    searchSpectra.DeselectSearchResult();
                }
                ShowCurrentSpectra();
                if (anyParameterWasNull)
                {
                    // Only the null case also zooms the X axis.
                    VM.SpectrumViewerVM?.GraphViewerVM.AutoZoomX?.Invoke();
                }
            }
        }

        private void databaseSearchExportVM_OnSettingsChanged()
        {
            // Mirrors the export checkbox back into the options parameter.
            VM.SearchOptionsVM.UseDisplayColumnOrder.ValueSilent = VM.DatabaseSearchExportVM.UseDisplayColumnOrder;
        }

        private void copyOriginalToClipboard()
        {
            Logger.LogWithCall(LogLevel.Info);
            // Stops when the license check returns false.
            if (!LicenseProvider.ShowNoLicenseInfoIfNotLicensed(DatabaseManager.IsTrueMatchLicensed))
            {
                return;
            }
            ExportResults.CopyOriginalToClipboard(databaseManager.DatabaseSpectraProvider, searchSpectra.MarkedResultsHelper.MarkedOrSelectedResults);
        }

        private void copyDemixesToClipboard()
        {
            Logger.LogWithCall(LogLevel.Info);
            if (!LicenseProvider.ShowNoLicenseInfoIfNotLicensed(DatabaseManager.IsTrueMatchLicensed))
            {
                return;
            }
            ExportResults.CopyDemixesToClipboard(databaseManager.DatabaseSpectraProvider, searchSpectra, VM.SearchSpectraVM.LastSearchInfo, VM.SearchOptionsVM);
        }

        private void saveAllResultsToASCIITableFile()
        {
            Logger.LogWithCall(LogLevel.Info);
            if (!LicenseProvider.ShowNoLicenseInfoIfNotLicensed(DatabaseManager.IsTrueMatchLicensed))
            {
                return;
            }
            // Exports in stored order unless the display column order is requested, in which case
            // the sorted list is used.
            var printList = VM.SearchSpectraVM.SearchSpectrumVMList;
            if (VM.DatabaseSearchExportVM.UseDisplayColumnOrder)
            {
                printList = VM.SearchSpectraVM.SearchSpectrumVMListSorted;
            }

            ExportResults.SaveAllResultsToASCIITableFile(printList);
        }

        public void StartSearch(SearchKind aSearchKind, SearchResultVM aResultForMultiSearchOrNull = null)
        {
            // Returns without a message when the kind is not allowed, for example a demix without
            // multiple user data.
            if (!isSearchAllowed(aSearchKind))
            {
                return;
            }

            Logger.LogWithCall(LogLevel.Info);
            try
            {
                // Cancellation and errors surface as exceptions and are sorted out by
                // handleSearchExceptions.
                var result = ProgressHelper.ShowRunTask("Searching ...", aProgress => CalculateSearch(aSearchKind, aResultForMultiSearchOrNull, aProgress));

                // The warning does not stop the result from being stored.
                if (result.AlgorithmResult.AtLeastOneSpectrumHasNoOverlap)
                {
                    DialogHelper.ShowWarning("At least one search spectrum has no overlap with all database spectra.\nCheck your search range and minimum overlap parameter.");
                }

                searchSpectra.SetSearchResults(result);
            }
            catch (Exception ex)
            {
                handleSearchExceptions(ex, aSearchKind);
            }
            finally
            {
                // Forces a collection whether the search succeeded or failed.
                GC.Collect();
            }
        }

        /// <summary>
        /// Preprocesses the search spectra, then runs the algorithm and reports through
        /// aCombinedProgress; aResultForMultiSearchOrNull is attached to the search information
        /// unchanged.
        /// </summary>
        public CombinedSearchResult CalculateSearch(SearchKind aSearchKind, SearchResultVM aResultForMultiSearchOrNull, ICombinedProgress aCombinedProgress)
        { 
            var searchSpectrumList = searchSpectra.SearchSpectrumList;
            List<EquidistantRamanSpectrum> preprocessedSearchSpectra = null;
            // Self searches preprocess each spectrum directly and bypass the cache; other kinds
            // reuse cached preprocessing and report progress while updating it. Both keep the
            // order of SearchSpectrumList, so three input spectra give three preprocessed spectra
            // at the same indexes.
            if (aSearchKind == SearchKind.Self)
            {
                preprocessedSearchSpectra = searchSpectrumList.Select(x => PreprocessingCache.CalculateWithoutConsiderOptimize(VM.SearchOptionsVM, x.OriginalSpectrumArbitrarySpaced)).ToList();
            }
            else
            {
                var unPreprocessed = searchSpectrumList.Select(x => x.OriginalSpectrumArbitrarySpaced).ToList();

                preprocessedSearchSpectra = preprocessingCache.UpdateAndGetCache(unPreprocessed, VM.SearchOptionsVM, aCombinedProgress.MainText, aCombinedProgress.Percentage);
            }

            // The unprocessed originals are passed alongside the preprocessed spectra for demix
            // use.
            var originalSearchSpectrumForDemix = searchSpectrumList.Select(x => x.OriginalSpectrumArbitrarySpaced).ToList();

            var searchInformation = new SearchInformation(preprocessedSearchSpectra, originalSearchSpectrumForDemix, VM.SearchOptionsVM, aSearchKind);
            searchInformation.ResultForMultiSearchOrNull = aResultForMultiSearchOrNull;

            var resultSearchSpectrum = SearchAlgorithmStarter.StartSearch(databaseManager.DatabaseSpectraProvider, searchInformation, aCombinedProgress);

            GC.Collect();

            return resultSearchSpectrum;
            
        }

        private void handleSearchExceptions(Exception aException, SearchKind aSearchKind)
        {
            // Known search failures are shown to the user and swallowed; any other exception is
            // rethrown wrapped with its message and leaves StartSearch after its finally block.
            switch (aException)
            {
                case NoDatabaseSelectedException _:
                    {
                        Logger.LogWithCall("No Database Selected, showing Selection");
                        databaseManager.DatabaseSelection.ShowModal();
                        break;
                    }

                case MaskRangeNotValidException _:
                    {
                        var wantsToSetToDefault = DialogHelper.ShowYesNo($"{aException.Message}\n\nUse default search mask?");
                        if (wantsToSetToDefault.IsYesOrOK())
                        {
                            VM.SearchOptionsVM.SearchMaskVM.UseDefault();
                            // Retries the whole search with the default mask, passing through the
                            // same guard and handler again.
                            StartSearch(aSearchKind);
                        }
                        break;
                    }

                case DatabaseNotReadyException aNotReadyException:
                    {
                        DialogHelper.ShowInformation(aNotReadyException.Message);
                        break;
                    }

                case DatabaseNoSpectraException _:
                    {
                        DialogHelper.ShowInformation("Database used for search has no spectra, possible reasons:\n\n" +
                                                        "- Database is empty\n" +
                                                        "- Wrong include/exclude filters are set\n" +
                                                        "- No ST Japan category is selected");
                        databaseManager.DatabaseSelection.ShowModal();
                        break;
                    }

                case OperationCanceledException _:
                    {
                        // A cancelled search is only logged.
                        Logger.Log("Search canceled");
                        break;
                    }

                default:
                    {
                        throw new Exception($"Exception during Database Search: {aException.Message}", aException);
                    }
            }
        }

        private bool isSearchAllowed(SearchKind aSearchKind)
        {
            // Demix and self searches need multiple user data; every other kind needs at least one
            // search spectrum.
            if (SearchKindHelper.IsDemixOrSelf(aSearchKind))
            {
                return VM.SearchSpectraVM.HasMultipleUserData;
            }
            return searchSpectra.SearchSpectrumList.Count > 0;
        }

        public void Activate()
        {
            if (isActive)
            {
                return;
            }

            isActive = true;
            // Points the graph's mask at the search mask before the first redraw.
            VM.SpectrumViewerVM.GraphViewerVM.MaskVM = VM.SearchOptionsVM.SearchMaskVM;
            ShowCurrentSpectra();
        }

        public void Deactivate()
        {
            isActive = false;
        }

        /// <summary>
        /// Updates the search metadata, then shows either the selected result's comparison spectra
        /// or just the preprocessed search spectrum.
        /// </summary>
        public void ShowCurrentSpectra(bool zoomOutX = false)
        {
            if (!isActive)
            {               
                return;
            }
            
            VM.SpectrumViewerVM.SearchSpectrumMetaDataVM.MetaData = searchSpectra.GetMetaDataFromSelectedUserSpectrum();

            // A result is drawn only when both a selected result and a last result exist.
            if (VM.SearchSpectraVM?.SelectedSearchResult != null && searchSpectra.LastResult != null)
            {
                showSelectedResult();
            }
            else
            {
                showNoResult();
            }

            if (zoomOutX)
            {
                // The zoom is skipped when neither spectrum is shown.
                if (VM.SpectrumViewerVM.DatabaseSpectrumOrNull != null ||
                    VM.SpectrumViewerVM.SearchSpectrumOrNull != null)
                {
                    VM.SpectrumViewerVM.GraphViewerVM.AutoZoomX?.Invoke();
                }
            }
        }

        private void showSelectedResult()
        {
            var searchResultVM = VM.SearchSpectraVM.SelectedSearchResult;
            VM.SpectrumViewerVM.DatabaseMetaDataVM.MetaData = databaseManager.MetaDataProvider.GetMetaDataWithKeysAsStringsAndCategoriesByIdentifier(searchResultVM.DatabaseResultID);
            // The viewer's choice is written into the stored search info before the comparison
            // spectra are computed from it.
            searchSpectra.LastResult.SearchInfo.ShowOriginalSearchSpectrum = VM.ShowOriginalSearchSpectrum;
            var result = SearchAlgorithmStarter.GetComparisonSpectraOrNull(databaseSpectraProvider, searchSpectra.LastResult.SearchInfo, searchResultVM);

            if (result == null) //Can happen if the database changed, e.g. converted to HDF5
            {
                // A null result clears the viewer and warns instead of leaving the previous
                // spectra on screen.
                showNoResult();
                ShowDatabaseChangedWarning();
                return;
            }

            VM.SpectrumViewerVM.DatabaseSpectrumOrNull = result.DatabaseSpectrum;
            VM.SpectrumViewerVM.SearchSpectrumOrNull = result.SearchSpectrum;  
        }

        public static void ShowDatabaseChangedWarning()
        {
            DialogHelper.ShowWarning("Could not create result spectra. Make sure the Database content did not change meanwhile.");
        }

        private void showNoResult()
        {
            // Clears the database side, then shows the selected search spectrum preprocessed with
            // the current options without the cache; with no selected search spectrum the search
            // side is cleared too.
            VM.SpectrumViewerVM.DatabaseMetaDataVM.MetaData = null;
            VM.SpectrumViewerVM.DatabaseSpectrumOrNull = null;

            EquidistantRamanSpectrum searchSpectrumOrNull = null;
            if (searchSpectra.SelectedSearchSpectrumOrNull != null)
            {
                searchSpectrumOrNull = PreprocessingCache.CalculateWithoutConsiderOptimize(VM.SearchOptionsVM, searchSpectra.SelectedSearchSpectrumOrNull.OriginalSpectrumArbitrarySpaced);
            }
            VM.SpectrumViewerVM.SearchSpectrumOrNull = searchSpectrumOrNull;
        }
    }
}
