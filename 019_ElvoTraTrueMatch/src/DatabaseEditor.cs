/*
 * Runs the database editor screen, linking its view model to a sample list, a single-spectrum
 * comparison, a sample-properties editor and the add options. It tracks the selected database and
 * the search spectra and spectrum viewer handed in from outside. While the editor is active it
 * draws the preprocessed search spectrum and the matching database spectrum in that viewer.
 * Databases are first read when the view reports it is visible, and re-read on every later
 * OnDatabasesLoaded. The isActive flag, set by Activate and cleared by Deactivate, gates all
 * drawing, so Activate must follow SetSearchSpectraAndSpectrumViewer for anything to appear.
 */
using Castle.Components.DictionaryAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Licensing;
using ElvoTra.Base.UserManagement;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public class DatabaseEditor
    {
        private readonly DatabaseManager databaseManager;
        private readonly SampleList sampleList;
        private readonly IDefaultOptionsProvider defaultOptionsProvider;
        private readonly SingleComparison singleComparison;
        private readonly SampleProperties addDeleteSampleProperties;

        /// <summary>
        /// Null until SetSearchSpectraAndSpectrumViewer supplies them, and reset by the Remove
        /// methods; while the viewer is null, showCurrentSpectra draws nothing.
        /// </summary>
        private SearchSpectra searchSpectraOrNull;
        private SpectrumViewerVM spectrumViewerVMOrNull;

        private List<DatabaseInstance> databasesOrNull;
        private DatabaseInstance selectedDatabaseOrNull;

        /// <summary>
        /// While false, showCurrentSpectra returns at once and SetSearchSpectraAndSpectrumViewer
        /// does not push the mask into the viewer.
        /// </summary>
        private bool isActive;
        /// <summary>
        /// Stays false until the first visibility notification, so OnDatabasesLoaded events before
        /// that are ignored and the databases are read only once the view is shown.
        /// </summary>
        private bool wasShown;

        public DatabaseEditor(DatabaseManager aDatabaseManager)
        {
            databaseManager = aDatabaseManager;
            aDatabaseManager.OnDatabasesLoaded += () => initializeIfAlreadyShown();
            // The same manager object also serves as the provider of the default options,
            // including the last selected database ID.
            defaultOptionsProvider = aDatabaseManager;

            VM = new DatabaseEditorVM();
            VM.OnViewIsVisible += () => initializeAfterShow();

            VM.AddOptionsVM = new DatabaseAddOptionsVM(defaultOptionsProvider.DefaultOptions);
            // Mask edits redraw the mask only when a viewer is attached; otherwise they have no
            // visible effect.
            VM.AddOptionsVM.AddMaskVM.Mask.OnMaskChanged += () =>
            {
                spectrumViewerVMOrNull?.GraphViewerVM.UpdateMask();
            };

            // The popup can only open when the selected database is modifiable and search spectra
            // are present, and the user holds the editor right.
            VM.ShowAddOptionsCommand = new ActionCommand(
                () => { VM.AddOptionsPopupOpen = true; },
                () => VM.IsModifiableDatabaseAndUserDataPresent,
                UserRight.Search_ConfigureEdit_DatabaseEditor);
            VM.OnSelectedDatabaseChanged += vm_OnSelectedDatabaseChanged;

            addDeleteSampleProperties = new SampleProperties(defaultOptionsProvider.DefaultOptions.SamplePropertyConfig);
            VM.AddDeleteSamplePropertiesVM = addDeleteSampleProperties.VM;

            sampleList = new SampleList(VM.AddOptionsVM);
            sampleList.OnSelectedSampleOrSpectrumChanged += () => sampleList_onSelectedSampleOrSpectrumChanged();
            sampleList.OnSampleNameChanged += sampleList_OnSampleNameChanged;
            VM.SampleListVM = sampleList.VM;

            singleComparison = new SingleComparison(aDatabaseManager, VM.AddOptionsVM);
            VM.SingleComparisonVM = singleComparison.VM;
            // Exports the selected sample's chosen database spectrum with the typed text; it can
            // run only when such a spectrum exists and the developer flag behind ExportAvailable
            // is set.
            VM.ExportCommand = new ActionCommand(
                () => PDFReportTrueMatch.ExportSingleSpectrumWithText(
                        aDatabaseManager,
                        sampleList.VM.SelectedSample?.SampleEntry.GetSelectedDatabaseSpectrumOrNull(),
                        VM.ExportText),
                () => sampleList.VM.SelectedSample?.SampleEntry.GetSelectedDatabaseSpectrumOrNull() != null && VM.ExportAvailable);

            VM.AddOptionsVM.OnOptionsChangedNullOnDefault += addOptionsVM_OnOptionsChanged;

            // After the merge dialog returns, the sample list is reloaded so that it shows any
            // samples the merge added.
            VM.MergeDatabasesCommand = new ActionCommand(() =>
            {
                DatabaseMerger.Show(aDatabaseManager, VM.SelectedDatabaseVM);
                sampleList.UpdateSampleList();
            },
                () => VM.SelectedDatabaseVM != null,
                UserRight.Search_ConfigureEdit_DatabaseEditor);

            VM.CopySpectrumToClipboardCommand = new ActionCommand(
                () => copySpectrumToClipboard(VM.SampleListVM.SelectedSample),
                () => VM.SampleListVM.SelectedSample?.HasDatabaseSpectra == true);
        }

        public DatabaseEditorVM VM { get; }

        /// <summary>
        /// Compares references, so a stale call for a viewer that has already been replaced leaves
        /// the current one in place.
        /// </summary>
        public void RemoveSpectrumViewerIfPresent(SpectrumViewerVM aSpectrumViewerVM)
        {
            if (spectrumViewerVMOrNull == aSpectrumViewerVM)
            {
                spectrumViewerVMOrNull = null;
            }
        }

        public void RemoveSearchSpectraIfPresent(SearchSpectra aSearchSpectraOrNull)
        {
            if (searchSpectraOrNull == aSearchSpectraOrNull)
            {
                setSearchSpectra(null);
            }
        }

        /// <summary>
        /// The search spectra are set first so that setMaskVMIntoGraphViewerIfNecessary sees them;
        /// when inactive, the mask is pushed later by Activate.
        /// </summary>
        public void SetSearchSpectraAndSpectrumViewer(SearchSpectra aSearchSpectraOrNull, SpectrumViewerVM aSpectrumViewerVM)
        {
            setSearchSpectra(aSearchSpectraOrNull);
            spectrumViewerVMOrNull = aSpectrumViewerVM;
            if (isActive)
            {
                setMaskVMIntoGraphViewerIfNecessary();
            }
        }

        /// <summary>
        /// The handler is removed from the old instance before the swap, so it no longer triggers
        /// redraws; the modifiable flags are refreshed because
        /// IsModifiableDatabaseAndUserDataPresent depends on search spectra being present.
        /// </summary>
        private void setSearchSpectra(SearchSpectra aSearchSpectraOrNull)
        {
            if (searchSpectraOrNull != null)
            {
                searchSpectraOrNull.OnSelectedResultOrSelectedSearchSpectrumChanged -= searchSpectra_OnSelectedResultOrSelectedSearchSpectrumChanged;
            }

            searchSpectraOrNull = aSearchSpectraOrNull;

            if (searchSpectraOrNull != null)
            {
                searchSpectraOrNull.OnSelectedResultOrSelectedSearchSpectrumChanged += searchSpectra_OnSelectedResultOrSelectedSearchSpectrumChanged;
            }

            singleComparison.SetSearchSpectra(aSearchSpectraOrNull);
            sampleList.SetSearchSpectra(aSearchSpectraOrNull);
            updateIsModifiable();
        }

        public void Activate()
        {
            // Must be set before showCurrentSpectra, which returns without drawing while the flag
            // is false.
            isActive = true;

            setMaskVMIntoGraphViewerIfNecessary();
            showCurrentSpectra();
        }

        private void setMaskVMIntoGraphViewerIfNecessary()
        {
            // Both are needed: the mask is only placed into the viewer once search spectra and a
            // viewer are attached.
            if (searchSpectraOrNull != null && spectrumViewerVMOrNull != null)
            {
                spectrumViewerVMOrNull.GraphViewerVM.MaskVM = VM.AddOptionsVM.AddMaskVM;
            }
        }

        public void Deactivate()
        {
            // Only clears the flag; the mask already placed in the viewer stays there.
            isActive = false;
        }

        private void searchSpectra_OnSelectedResultOrSelectedSearchSpectrumChanged()
        {
            showCurrentSpectra();
        }

        private void sampleList_OnSampleNameChanged(SampleEntry aSampleEntry)
        {
            // The new name is written into the selected database's cache, then the view is redrawn
            // so that it shows the changed name.
            selectedDatabaseOrNull?.Cache.ChangeSampleName(aSampleEntry.SampleID, aSampleEntry.SampleName);
            showCurrentSpectra();
        }

        private void sampleList_onSelectedSampleOrSpectrumChanged()
        {
            addDeleteSampleProperties.SetSelectedSample(sampleList.VM.SelectedSample?.SampleEntry);
            updateSingleComparisonAndShowCurrentSpectra();
        }

        private void vm_OnSelectedDatabaseChanged()
        {
            setSelectedDatabase(VM.SelectedDatabaseVM?.Database);
        }

        private void addOptionsVM_OnOptionsChanged(Parameter aParameterOrNull)
        {
            // Only background-removal settings or a null parameter trigger a redraw; any other
            // option change is ignored here. A null parameter also auto-zooms the x-axis.
            if (aParameterOrNull == VM.AddOptionsVM.BackgroundSubtractionShapeSize || aParameterOrNull == VM.AddOptionsVM.RemoveBackground || aParameterOrNull == null)
            {
                showCurrentSpectra();
                if (aParameterOrNull == null)
                {
                    spectrumViewerVMOrNull?.GraphViewerVM.AutoZoomX?.Invoke();
                }
            }
        }

        private void updateSingleComparisonAndShowCurrentSpectra()
        {
            var aSelectedDatabaseSpectrumOrNull = sampleList.VM.SelectedSample?.SampleEntry.GetSelectedDatabaseSpectrumOrNull();
            singleComparison.SetSelectedDatabaseSpectrum(aSelectedDatabaseSpectrumOrNull);
            showCurrentSpectra();
            // Makes WPF re-check CanExecute, so that commands such as Export and Copy, which
            // depend on the selected sample, update their enabled state.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        private void initializeAfterShow()
        {
            // One-shot guard: later visibility notifications do nothing, and reloads come through
            // initializeIfAlreadyShown instead.
            if (wasShown)
            {
                return;
            }

            initializeDatabases();

            wasShown = true;
        }

        private void initializeIfAlreadyShown()
        {
            if (wasShown)
            {
                initializeDatabases();
            }
        }

        private void initializeDatabases()
        {
            // Without a configuration there is nothing to list, so the current list and selection
            // are left untouched.
            if (databaseManager.ConfigurationVM == null)
            {
                return;
            }

            var loadedDatabases = databaseManager.ConfigurationVM.LoadedDatabases;
            // Looks up the loaded database whose ID matches the persisted LastSelectedDatabaseID.
            var lastSelectedDatabaseOrNull = loadedDatabases.Where(x => x.Database?.DatabaseInfo.DatabaseID == defaultOptionsProvider.DefaultOptions.LastSelectedDatabaseID).SingleOrNull();

            // Cleared without raising OnSelectedDatabaseChanged before the list is replaced.
            VM.SetSelectedDatabaseVMSilent(null);
            databasesOrNull = loadedDatabases.ToList();
            VM.DatabaseVMs = databasesOrNull.Select(x => x.VM).ToList();
            // Falls back to the first database when the lookup gives null; with an empty list,
            // null is selected.
            if (lastSelectedDatabaseOrNull == null && databasesOrNull.Count > 0)
            {
                setSelectedDatabase(databasesOrNull[0]);
            }
            else
            {
                setSelectedDatabase(lastSelectedDatabaseOrNull);
            }
        }

        private void setSelectedDatabase(DatabaseInstance aSelectedDatabaseOrNull)
        {
            selectedDatabaseOrNull = aSelectedDatabaseOrNull;
            // Uses the silent setter, so vm_OnSelectedDatabaseChanged does not fire and call this
            // method again.
            VM.SetSelectedDatabaseVMSilent(selectedDatabaseOrNull?.VM);
            logSelectedDatabaseName(selectedDatabaseOrNull);
            updateLastSelectedInDefaults();
            sampleList.SetSelectedDatabase(selectedDatabaseOrNull);
            updateIsModifiable();
            // Requests a full garbage collection after every database switch.
            GC.Collect();
        }

        /// <summary>
        /// Stores the selected database's ID as the default; with no selection or no Database
        /// object, it stores Guid.Empty, which matches no database ID on the next load.
        /// </summary>
        private void updateLastSelectedInDefaults()
        {
            if (selectedDatabaseOrNull != null && selectedDatabaseOrNull.Database != null)
            {
                defaultOptionsProvider.DefaultOptions.LastSelectedDatabaseID = selectedDatabaseOrNull.Database.DatabaseInfo.DatabaseID;
                return;
            }

            defaultOptionsProvider.DefaultOptions.LastSelectedDatabaseID = Guid.Empty;
        }

        private void updateIsModifiable()
        {
            // Example: with a modifiable database but no search spectra, IsModifiableDatabase is
            // true while IsModifiableDatabaseAndUserDataPresent is false, so the add options stay
            // closed.
            var isModifiableDatabase = selectedDatabaseOrNull?.IsModifiable ?? false;
            VM.IsModifiableDatabaseAndUserDataPresent = isModifiableDatabase && searchSpectraOrNull != null;
            VM.IsModifiableDatabase = isModifiableDatabase;
            VM.IsModifiableDatabaseAndUserAllowedToEdit = isModifiableDatabase && UserRightsProvider.IsFeatureAllowed(UserRight.Search_ConfigureEdit_DatabaseEditor);

            addDeleteSampleProperties.SetIsModifiable(isModifiableDatabase);
        }

        private static void logSelectedDatabaseName(DatabaseInstance aSelectedDatabaseOrNull)
        {
            // Logs the literal "Null" when nothing is selected.
            var databaseName = aSelectedDatabaseOrNull?.DatabaseName ?? "Null";
            Logger.LogWithCall("SelectedDatabase = \"" + databaseName + "\"");
        }

        private void showCurrentSpectra()
        {
            // Nothing is drawn without a viewer or while inactive; the next Activate redraws.
            if (spectrumViewerVMOrNull == null || !isActive)
            {
                return;
            }

            var databaseSpectrumOrNull = sampleList.VM.SelectedSample?.SampleEntry.GetSelectedDatabaseSpectrumOrNull();
            EquidistantRamanSpectrum searchSpectrumOrNull = null;
            if (searchSpectraOrNull?.SelectedSearchSpectrumOrNull != null)
            {
                var searchSpectrum = searchSpectraOrNull.SelectedSearchSpectrumOrNull;
                // The user's raw spectrum is preprocessed with the current add options, so the
                // chart reflects the settings as they are being edited.
                var preprocessedSearchSpectrum = PreprocessingCache.CalculateWithoutConsiderOptimize(VM.AddOptionsVM, searchSpectrum.OriginalSpectrumArbitrarySpaced);
                searchSpectrumOrNull = preprocessedSearchSpectrum;

                if (databaseSpectrumOrNull != null)
                {
                    // The database spectrum is fitted onto the preprocessed search spectrum only
                    // when both exist; with no search spectrum, it is shown unfitted.
                    databaseSpectrumOrNull = FitHelper.FitFirstSpectrumToSecond(databaseSpectrumOrNull, preprocessedSearchSpectrum);
                }
            }

            if (databaseSpectrumOrNull == null)
            {
                spectrumViewerVMOrNull.DatabaseMetaDataVM.MetaData = null;
            }
            else
            {
                // The metadata is looked up by the spectrum's identifier after fitting, so it
                // matches the spectrum that is displayed.
                spectrumViewerVMOrNull.DatabaseMetaDataVM.MetaData = databaseManager.MetaDataProvider.GetMetaDataWithKeysAsStringsAndCategoriesByIdentifier(databaseSpectrumOrNull.Identifier);
            }

            spectrumViewerVMOrNull.SearchSpectrumMetaDataVM.MetaData = searchSpectraOrNull?.GetMetaDataFromSelectedUserSpectrum();
            spectrumViewerVMOrNull.DatabaseSpectrumOrNull = databaseSpectrumOrNull;
            spectrumViewerVMOrNull.SearchSpectrumOrNull = searchSpectrumOrNull;

            // Called last, after both spectra have been assigned.
            singleComparison.UpdateHQI();
        }

        private void copySpectrumToClipboard(SampleEntryVM sampleEntryVM)
        {
            // Stops when the license check returns false.
            if(!LicenseProvider.ShowNoLicenseInfoIfNotLicensed(DatabaseManager.IsTrueMatchLicensed))
            {
                return;
            }

            var databaseSpectrumOrNull = sampleEntryVM.SampleEntry.GetSelectedDatabaseSpectrumArbOrNull();
            if (databaseSpectrumOrNull == null)
            {
                // The command's CanExecute requires HasDatabaseSpectra, but an arbitrary-spaced
                // spectrum can still be missing, and in that case this throws.
                throw new Exception("No Spectrum found");
            }

            ExportRamanData.ExportToClipboard(ArbitrarySpacedHelper.ToArbitrarySpacedNonDB(databaseSpectrumOrNull), false);
        }
    }
}
