/*
 * Builds and drives one database window that pairs a shared database editor with an optional
 * search of given spectra. The constructors store the parts and call createVM, which wires a view
 * model, hooks its events and picks the starting tab. Later tab changes and navigation events call
 * activateEditorOrDatabaseSearch, which activates the editor or the search according to the
 * selected tab. Because the editor is shared, navigation hands it this window's spectra and
 * viewer, and disposal takes them back and releases the search and viewer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public class DatabaseCombined
    {
        /// <summary>
        /// The values are cast to int and compared with VM.SelectedTabIndex, so Search means tab 0
        /// and Database tab 1; reordering them swaps which tab activates what.
        /// </summary>
        public enum TabKind
        {
            Search,
            Database
        }

        private readonly DatabaseEditor databaseEditor;

        /// <summary>
        /// Static and starting at 1, it gives each instance a number used only in log lines: the
        /// first instance built logs as 1, the next as 2.
        /// </summary>
        private static ulong globalInstanceCounter = 1;
        private ulong myInstanceNumber;
        /// <summary>
        /// Set only while activateEditorOrDatabaseSearch runs, so a nested call during activation
        /// returns at once instead of switching components again.
        /// </summary>
        private bool activating;
        /// <summary>
        /// DatabaseSearchOrNull must be built before createVM, which only wires the search tab when
        /// both it and the search spectra are present.
        /// </summary>
        public DatabaseCombined(DatabaseManager aDatabaseManager, DatabaseEditor aDatabaseEditor, SearchSpectra aSearchSpectra)
        {
            DatabaseManager = aDatabaseManager;
            databaseEditor = aDatabaseEditor;
            SearchSpectraOrNull = aSearchSpectra;
            DatabaseSearchOrNull = new DatabaseSearch(aDatabaseManager, aSearchSpectra);
            VM = createVM();
        }

        /// <summary>
        /// Here SearchSpectraOrNull and DatabaseSearchOrNull stay null, so createVM opens the
        /// Database tab and the title stays "Database Viewer".
        /// </summary>
        public DatabaseCombined(DatabaseManager aDatabaseManager, DatabaseEditor aDatabaseEditor)
        {
            DatabaseManager = aDatabaseManager;
            databaseEditor = aDatabaseEditor;
            VM = createVM();
        }

        public DatabaseCombinedVM VM { get; private set; }
        public DatabaseManager DatabaseManager { get; }
        public SearchSpectra SearchSpectraOrNull { get; }
        public DatabaseSearch DatabaseSearchOrNull { get; private set; }

        /// <summary>
        /// Assigns the instance number, gives the spectrum viewer the metadata keys found on the
        /// search spectra, and builds the view model. Then it hooks events, sets the title and
        /// starts on the search tab or the Database tab, and returns the same object it stored in
        /// VM.
        /// </summary>
        private DatabaseCombinedVM createVM()
        {
            setInstanceNumber();
            var aSearchSpectrumMetaDataKeys = getAllSearchSpectrumMetaDataKeys(SearchSpectraOrNull?.SearchSpectrumList);
            var spectrumViewerVM = new SpectrumViewerVM(DatabaseManager, aSearchSpectrumMetaDataKeys);
            VM = new DatabaseCombinedVM(databaseEditor.VM, spectrumViewerVM) { SearchSpectraVM = SearchSpectraOrNull?.VM };

            VM.OnDisposed += vm_OnDisposed;
            VM.OnNavigatedToEvent += vm_OnNavigatedToEvent;
            VM.OnTabIndexChanged += vm_OnTabIndexChanged;

            VM.IsLicensed = DatabaseManager.IsTrueMatchLicensed;

            updateTitle();

            if (SearchSpectraOrNull != null && DatabaseSearchOrNull != null)
            {
                SearchSpectraOrNull.VM.PropertyChanged += searchSpectraVM_PropertyChanged;
                DatabaseSearchOrNull.VM.SearchSpectraVM = SearchSpectraOrNull.VM;
                DatabaseSearchOrNull.VM.SpectrumViewerVM = VM.SpectrumViewerVM;
                VM.DatabaseSearchVM = DatabaseSearchOrNull.VM;
                // The tab index is not set here, so the search tab is activated only if the view
                // model starts on it.
                activateEditorOrDatabaseSearch();
            }
            else
            {
                VM.SelectedTabIndex = (int)TabKind.Database;
            }
            return VM;
        }

        private void setInstanceNumber()
        {
            myInstanceNumber = globalInstanceCounter;
            globalInstanceCounter++;
        }

        /// <summary>
        /// Gathers each distinct metadata key over all spectra: a null list gives an empty set, a
        /// spectrum with null metadata adds nothing, and a key found on several spectra is kept
        /// once.
        /// </summary>
        private static HashSet<string> getAllSearchSpectrumMetaDataKeys(List<SearchSpectrum> aSearchSpectrumListOrNull)
        {
            var aSearchSpectrumMetaKeys = new HashSet<string>();
            aSearchSpectrumListOrNull?.ForEach(x =>
            {
                var list = x.OriginalSpectrumArbitrarySpaced.MetaData?.Select(k => k.Key).ToList();
                list?.ForEach(k => aSearchSpectrumMetaKeys.Add(k));
            });
            return aSearchSpectrumMetaKeys;
        }

        private void vm_OnTabIndexChanged()
        {
            var tab = "Search";
            if (VM.SelectedTabIndex == (int)TabKind.Database)
                tab = "Database";
            Logger.Log("Instance " + myInstanceNumber + " - Changed to Tab \"" + tab + "\"", LogLevel.Info);

            // Activation is queued on the dispatcher rather than run here, and the IsDisposed
            // check skips it when the window closed before the queued work ran.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (VM.IsDisposed)
                    return;
                activateEditorOrDatabaseSearch();
            }));
        }

        /// <summary>
        /// The editor is shared between windows, so it is deactivated first, then given this
        /// window's search spectra and viewer, before the selected tab decides what to activate.
        /// </summary>
        private void vm_OnNavigatedToEvent()
        {
            Logger.LogWithCall("Instance " + myInstanceNumber);
            databaseEditor.Deactivate();
            databaseEditor.SetSearchSpectraAndSpectrumViewer(SearchSpectraOrNull, VM.SpectrumViewerVM);
            activateEditorOrDatabaseSearch();
        }

        /// <summary>
        /// Takes this window's spectra and viewer back out of the shared editor before disposing
        /// the search and viewer, and unsubscribes from the search spectra so they no longer update
        /// this title.
        /// </summary>
        private void vm_OnDisposed()
        {
            Logger.LogWithCall("Instance " + myInstanceNumber);
            databaseEditor.RemoveSearchSpectraIfPresent(SearchSpectraOrNull);
            databaseEditor.RemoveSpectrumViewerIfPresent(VM.SpectrumViewerVM);
            DatabaseSearchOrNull?.Dispose();
            DatabaseSearchOrNull = null;
            VM.SpectrumViewerVM.Dispose();
            if (VM.SearchSpectraVM != null)
                VM.SearchSpectraVM.PropertyChanged -= searchSpectraVM_PropertyChanged;
            VM.SearchSpectraVM = null;
        }

        private void searchSpectraVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            updateTitle();
        }

        private void updateTitle()
        {
            // With no search spectra or no selected spectrum the title falls back to "Database
            // Viewer"; otherwise it follows the selected spectrum's caption on each property
            // change.
            if (VM.SearchSpectraVM?.SelectedSearchSpectrumVM == null)
            {
                VM.Title = "Database Viewer";
                return;
            }

            VM.Title = VM.SearchSpectraVM.SelectedSearchSpectrumVM.Caption;
        }

        /// <summary>
        /// The search tab activates only when a search exists; without one the Search index changes
        /// nothing, while the Database index always switches to the editor.
        /// </summary>
        private void activateEditorOrDatabaseSearch()
        {
            if (activating)
                return;
            try
            {
                activating = true;
                if (VM.SelectedTabIndex == (int)TabKind.Search && VM.DatabaseSearchVM != null)
                {
                    databaseEditor.Deactivate();
                    DatabaseSearchOrNull?.Activate();
                }

                if (VM.SelectedTabIndex == (int)TabKind.Database)
                {
                    DatabaseSearchOrNull?.Deactivate();
                    databaseEditor.Activate();
                }
            }
            finally
            {
                activating = false;
            }
        }
    }
}
