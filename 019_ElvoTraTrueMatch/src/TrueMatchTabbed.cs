/*
 * Manages the TrueMatch tabs. Each tab is a DatabaseCombined view added to a shared Navigation,
 * and all tabs use the database manager and editor from one TrueMatchInfrastructure. Import tabs
 * come with search spectra and context commands that open a follow-up two- or three-component
 * search in a new tab. A database-browsing tab has no search spectra. When a debugger is attached,
 * developer flags can also run a search or a report test on a new import tab.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.Base.Persistence.SpectrumImporter;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public class TrueMatchTabbed : IDisposable
    {
        private readonly TrueMatchInfrastructure trueMatchInfrastructure;
        
        public readonly Navigation Navigation;
        public TrueMatchTabbedVM VM { get; } = new TrueMatchTabbedVM();

        public TrueMatchTabbed(TrueMatchInfrastructure aTrueMatchInfrastructure)
        {
            trueMatchInfrastructure = aTrueMatchInfrastructure;
            VM.DatabaseManagerVM = trueMatchInfrastructure.DatabaseManager.VM;

            Navigation = new Navigation();
            VM.Navigation = Navigation.VM;
            // Each VM given to the navigation is cast to DatabaseCombinedVM when it is navigated
            // to. Any other VM type would fail this cast.
            Navigation.OnNavigatedTo += aVM => ((DatabaseCombinedVM)aVM).SendNavigatedTo();
        }

        public void Dispose()
        {
            Navigation.Dispose();
        }

        public void CreateTabForImport(ImportedSpectrum[] aImport)
        {
            // The loaded configuration is applied before the options VM is built from the default
            // options.
            this.trueMatchInfrastructure.DatabaseManager.ApplyLoadedConfigurationInitial();
            Logger.LogWithCall("New TrueMatch Tab with " + aImport.Length + " Spectra");
            DatabaseSearchOptionsVM aSearchOptionsVM = new DatabaseSearchOptionsVM(this.trueMatchInfrastructure.DefaultOptionsProvider.DefaultOptions);
            // Each imported spectrum is converted to an arbitrary-spaced spectrum, and all of them
            // share one options VM.
            List<SearchSpectrum> aSearchSpectrumList = aImport.Select(x => ArbitrarySpacedHelper.FromImportedSpectrum(x)).ToList().Select(x => new SearchSpectrum(aSearchOptionsVM, x)).ToList();
            DatabaseCombined.TabKind aTabKind = DatabaseCombined.TabKind.Search;

            DatabaseCombined aDatabaseCombined = addDatabaseCombined(aSearchOptionsVM, aSearchSpectrumList, aTabKind);
            startDeveloperTestsIfNecessary(aDatabaseCombined, this.trueMatchInfrastructure.DatabaseManager);
        }

        private DatabaseCombined addDatabaseCombined(DatabaseSearchOptionsVM aSearchOptionsVM, List<SearchSpectrum> aSearchSpectrumList, DatabaseCombined.TabKind aTabKind)
        {
            SearchSpectra aSearchSpectra = new SearchSpectra(aSearchSpectrumList, aSearchOptionsVM);
            DatabaseCombined aDatabaseCombined = new DatabaseCombined(this.trueMatchInfrastructure.DatabaseManager, this.trueMatchInfrastructure.DatabaseEditor, aSearchSpectra);

            aSearchSpectra.VM.ShowStartComponentSearchContextMenu = true;
            // The two-component command is enabled only when a result is selected and it is not a
            // parent entry. The three-component command needs a selected result with fewer than
            // three sub-items.
            aSearchSpectra.VM.Start2ComponentSearchCommand = new ActionCommand(() => startMultiSearchFromResult(SearchKind.Components_2, aSearchSpectra, aSearchOptionsVM), () => aSearchSpectra.SelectedSearchResult != null && !aSearchSpectra.SelectedSearchResult.IsParent);
            aSearchSpectra.VM.Start3ComponentSearchCommand = new ActionCommand(() => startMultiSearchFromResult(SearchKind.Components_3, aSearchSpectra, aSearchOptionsVM), () => aSearchSpectra.SelectedSearchResult != null && aSearchSpectra.SelectedSearchResult.SubItems.Count < 3);

            aDatabaseCombined.VM.SelectedTabIndex = (int)aTabKind;
            Navigation.AddNewVM(aDatabaseCombined.VM);
            return aDatabaseCombined;
        }

        private void startMultiSearchFromResult(SearchKind aKind, SearchSpectra aSearchSpectra, DatabaseSearchOptionsVM aSearchOptionsVM)
        {
            SearchResultVM aRes = aSearchSpectra.SelectedSearchResult;
            // The new tab gets a fresh search spectrum for each spectrum whose results contain the
            // selected result. It is built from that spectrum's original arbitrary-spaced data and
            // the same options VM.
            List<SearchSpectrum> aSearchSpectrumList = aSearchSpectra.SearchSpectrumList.Where(x => x.AllSearchResults != null && x.AllSearchResults.Contains(aRes)).Select(x => new SearchSpectrum(aSearchOptionsVM, x.OriginalSpectrumArbitrarySpaced)).ToList();
            DatabaseCombined aDatabaseCombined = addDatabaseCombined(aSearchOptionsVM, aSearchSpectrumList, DatabaseCombined.TabKind.Search);
            if (aDatabaseCombined.DatabaseSearchOrNull == null)
                throw new Exception("aCombined.DatabaseSearchOrNull is null!");
            // The new search starts from the result that is selected in the source tab.
            aDatabaseCombined.DatabaseSearchOrNull.StartSearch(aKind, aSearchSpectra.SelectedSearchResult);
        }

        /// <summary>
        /// Runs only when a debugger is attached. SearchTest runs a simple search and puts its
        /// results into the tab. ReportTest writes a PDF report to a fixed path and then shuts the
        /// application down.
        /// </summary>
        private static void startDeveloperTestsIfNecessary(DatabaseCombined aDatabaseCombined, DatabaseManager aDatabaseManager)
        {
            if (Debugger.IsAttached)
            {
                if (DeveloperFlags.TrueMatch.SearchTest)
                {
                    if (aDatabaseCombined.DatabaseSearchOrNull == null)
                        throw new Exception("aDatabaseCombined.DatabaseSearchOrNull is null!");
                    if (aDatabaseCombined.SearchSpectraOrNull == null)
                        throw new Exception("aDatabaseCombined.SearchSpectraOrNull is null!");
                    CombinedSearchResult aResult = null;
                    ProgressHelper.ShowRunTask("Searching ...", (aProgress) => aResult = aDatabaseCombined.DatabaseSearchOrNull.CalculateSearch(SearchKind.Simple, null, aProgress));
                    aDatabaseCombined.SearchSpectraOrNull.SetSearchResults(aResult);
                }

                if (DeveloperFlags.TrueMatch.ReportTest)
                {
                    if (aDatabaseCombined.SearchSpectraOrNull == null)
                        throw new Exception("aDatabaseCombined.SearchSpectraOrNull is null!");
                    ReportCreator.CreateReport(aDatabaseManager, aDatabaseCombined.SearchSpectraOrNull, @"D:\Temp\TestReport.pdf");
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Opens a tab that shows the database only, with no search spectra, after the loaded
        /// configuration has been applied.
        /// </summary>
        public void ViewDatabaseContents()
        {
            Logger.LogWithCall(LogLevel.Debug);
            this.trueMatchInfrastructure.DatabaseManager.ApplyLoadedConfigurationInitial();
            DatabaseCombined aDatabaseCombined = new DatabaseCombined(this.trueMatchInfrastructure.DatabaseManager, this.trueMatchInfrastructure.DatabaseEditor);
            Navigation.AddNewVM(aDatabaseCombined.VM);
        }
    }
}
