/*
 * Runs TrueMatch on real database files in the custom databases folder, which each test gets empty
 * along with a fresh infrastructure. The helpers chain: spectrum builds a synthetic Raman spectrum
 * from Gaussian peaks, createDatabaseWith creates a database file, reloads the configuration, adds
 * each spectrum as a sample and marks all databases for search, and search preprocesses the search
 * spectra before it starts the algorithm. The tests then cover loading and saving the
 * configuration, database management, searches of each kind, the licence limit, sample editing and
 * merging, the refused export and the PDF report. Dispose disposes the infrastructure before
 * clearing the folder again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.TrueMatch.Contracts;
using ElvoTra.Base.Tests;
using Xunit;

namespace ElvoTra.TrueMatch.Tests
{
    /// <summary>
    /// The jobs of TrueMatch through its own code, unlicensed, on custom databases in the suite's
    /// custom databases folder (emptied before and after each test).
    /// </summary>
    public partial class TrueMatchTests : IDisposable
    {
        /// <summary>
        /// Static and shared by all tests, which is why the constructor and Dispose both clear it.
        /// </summary>
        private static readonly string customPath = ElvoTraDirectories.Instance.TrueMatch.CustomDatabasesPath;
        /// <summary>
        /// Three peak sets with no peak in common, so the spectra built from them are told apart by
        /// the search.
        /// </summary>
        private static readonly double[] peaksA = { 520, 1000, 1600 }, peaksB = { 450, 1300, 2900 }, peaksC = { 700, 1100, 2100 };
        private readonly TrueMatchInfrastructure infrastructure;

        public TrueMatchTests()
        {
            // Cleared before the infrastructure is created, so it loads no databases left by an
            // earlier run.
            clearCustomFolder();
            infrastructure = TrueMatchInfrastructure.Create(false);
        }

        public void Dispose()
        {
            // Disposing writes the configuration and user settings files, as the bootstrap test
            // checks, before the folder is cleared.
            infrastructure.Dispose();
            clearCustomFolder();
        }

        private DatabaseManager Manager => infrastructure.DatabaseManager;

        private static void clearCustomFolder()
        {
            if (Directory.Exists(customPath))
                Directory.Delete(customPath, true);
            // Delete then create leaves the folder existing and empty, whether or not it was
            // there.
            Directory.CreateDirectory(customPath);
        }

        private static ArbitrarySpacedRamanSpectrumDB spectrum(string aName, double[] aPeaks, double[] aWeights = null, double aShift = 0, double aNoise = 0, int aSeed = 1)
        {
            // Seeded, so a given seed always produces the same noise.
            var random = new Random(aSeed);
            // 1400 points from 200 to 2998 1/cm, 2 apart.
            var wavenumbers = Enumerable.Range(0, 1400).Select(i => 200 + 2.0 * i).ToArray();
            // Baseline 50 plus one Gaussian per peak of height 1000 times its weight and width
            // parameter 8, centred at peak plus shift, plus uniform noise within ±aNoise/2; at 520
            // with peaksA, no shift and no noise, y is about 50 + 1000 = 1050.
            var y = wavenumbers.Select(w => (float)(50 + aPeaks.Select((p, k) => (aWeights?[k] ?? 1) * 1000 * Math.Exp(-Math.Pow((w - p - aShift) / 8, 2))).Sum() + aNoise * (random.NextDouble() - 0.5))).ToArray();
            // Stored in nanometers, converted at 532 nm excitation.
            return new ArbitrarySpacedRamanSpectrumDB(DatabaseIdentifier.CreateNew(), aName, 532, wavenumbers.Select(w => WavenumberConverter.WavenumberToNanometer(w, 532)).ToArray(), y);
        }

        /// <summary>
        /// Peaks of A weighted aShare and those of B weighted 1 − aShare, with noise 20; a share of
        /// 0.6 gives A peaks 600 high and B peaks 400.
        /// </summary>
        private static ArbitrarySpacedRamanSpectrumDB mixture(double aShare) =>
            spectrum("Mix", peaksA.Concat(peaksB).ToArray(), peaksA.Select(_ => aShare).Concat(peaksB.Select(_ => 1 - aShare)).ToArray(), 0, 20);

        private DatabaseInstance createDatabaseWith(string aName, params ArbitrarySpacedRamanSpectrumDB[] aSpectra)
        {
            CustomDatabaseCreator.CreateNewDatabase(aName);
            // Reloading the configuration is what makes the new file appear among the loaded
            // databases found next.
            Manager.ApplyLoadedConfiguration();
            var instance = Manager.ConfigurationVM.LoadedDatabases.Single(x => x.DatabaseName == aName);
            var addOptions = new DatabaseAddOptionsVM(Manager.DefaultOptions);
            foreach (var s in aSpectra)
                SampleHelper.CreateSampleWithSearchSpectrum(new SearchSpectrum(searchOptions(), s), addOptions, instance);
            instance.Cache.Reset();
            // What the user does in the database selection: every database in every search set.
            Manager.DatabaseSelection.VM.SearchSetEditorVMs.ForEach(editor => editor.Databases.ForEach(x => x.UseForSearch = true));
            return instance;
        }

        private DatabaseSearchOptionsVM searchOptions() => new DatabaseSearchOptionsVM(Manager.DefaultOptions);

        private CombinedSearchResult search(SearchKind aKind, params ArbitrarySpacedRamanSpectrumDB[] aSearchSpectra) =>
            search(searchOptions(), aKind, aSearchSpectra);

        private CombinedSearchResult search(DatabaseSearchOptionsVM aOptions, SearchKind aKind, params ArbitrarySpacedRamanSpectrumDB[] aSearchSpectra)
        {
            var originals = aSearchSpectra.ToList();
            // The search spectra are preprocessed with the same options that the search then uses;
            // the originals are passed along as well.
            var equidistant = new PreprocessingCache().UpdateAndGetCache(originals, aOptions, new Progress<string>(), null);
            return SearchAlgorithmStarter.StartSearch(Manager.DatabaseSpectraProvider, new SearchInformation(equidistant, originals, aOptions, aKind), new SilentProgress());
        }

        [Fact]
        public void Bootstrap_LoadsTheCustomDatabases_RejectsADuplicateID_AndSavesOnDispose()
        {
            createDatabaseWith("First");
            // The copy has the same database ID as First, which is why loading it brings up the
            // "already loaded" message.
            File.Copy(customPath + "First.h5", customPath + "Second.h5");

            DialogUnitTester.Run(() => Manager.ApplyLoadedConfiguration(), new ElvoTraDialogUnitTestSettings<string>(ElvoTraDialogResult.OK, message => Assert.Contains("already loaded", message)));

            // Both files are listed, but only First is loaded.
            Assert.Equal(new[] { "First", "Second" }, Manager.ConfigurationVM.Databases.Select(x => x.DatabaseName));
            Assert.Equal("First", Manager.ConfigurationVM.LoadedDatabases.Single().DatabaseName);

            infrastructure.Dispose();
            Assert.True(File.Exists(ElvoTraDirectories.Instance.TrueMatch.DatabaseConfigurationFile));
            Assert.True(File.Exists(ElvoTraDirectories.Instance.TrueMatch.UserSettingsFile));
        }

        [Fact]
        public void DatabaseManager_CreatesRenamesInstallsBacksUpRestoresAndRemoves()
        {
            createDatabaseWith("Minerals", spectrum("A", peaksA));
            var minerals = Manager.ConfigurationVM.DatabaseVMs.Single();
            // Renaming also renames the file, as the install step below finds Rocks.h5.
            Assert.True(CustomDatabaseRenamer.RenameDatabase(minerals, Manager, "Rocks"));
            Assert.Equal(new[] { "Rocks" }, Manager.ConfigurationVM.Databases.Select(x => x.DatabaseName));

            var external = Path.Combine(Path.GetTempPath(), "Polymers.h5");
            File.Delete(external);
            using (var file = ContainerProvider.CreateDatabaseFile(DatabaseType.HF5))
                file.CreateDatabaseFile(external, Guid.NewGuid(), "Polymers");
            string sameName = "";
            // Installing the file that is already installed brings up a dialog and returns null.
            DialogUnitTester.Run(() => sameName = DatabaseInstallation.InstallExistingDatabase(Manager.ConfigurationVM, customPath + "Rocks.h5"), ElvoTraDialogResult.OK);
            Assert.Null(sameName);
            // The new external file, created with its own GUID, installs and joins the list.
            Assert.NotNull(DatabaseInstallation.InstallExistingDatabase(Manager.ConfigurationVM, external));
            Assert.Equal(new[] { "Polymers", "Rocks" }, Manager.ConfigurationVM.Databases.Select(x => x.DatabaseName));

            DialogUnitTester.Run(() => Assert.True(Backup.CreateBackup(Manager)), ElvoTraDialogResult.OK);
            // One backup file per database, in the backup subfolder of the custom path.
            var backups = Directory.GetFiles(customPath + ElvoTraDirectoriesBackupRestore.BackupSubDirectory, "*.h5");
            Assert.Equal(2, backups.Length);

            var rocks = Manager.ConfigurationVM.DatabaseVMs.Single(x => x.DatabaseName == "Rocks");
            // Yes answers the removal question; the file is deleted.
            DialogUnitTester.Run(() => Assert.True(CustomDatabaseRemover.RemoveDatabase(rocks, Manager)), ElvoTraDialogResult.Yes);
            Assert.False(File.Exists(customPath + "Rocks.h5"));

            // Only the Rocks backup is restored; both dialogs on the way are answered OK.
            DialogUnitTester.Run(() => Backup.RestoreBackup(Manager, backups.Where(x => x.EndsWith("Rocks.h5")).ToArray()), ElvoTraDialogResult.OK, ElvoTraDialogResult.OK);
            var restored = Manager.ConfigurationVM.LoadedDatabases.Single(x => x.DatabaseName == "Rocks");
            Assert.Equal("A", restored.Database.GetAllSamples().Single().SampleInfo.SampleName);
        }

        [Fact]
        public void Search_RanksTheKnownSpectrumFirst_DemixesAndFindsAMixture()
        {
            createDatabaseWith("Minerals", spectrum("A", peaksA), spectrum("B", peaksB), spectrum("C", peaksC));

            // Peaks of A shifted by +4 with noise 40 and seed 7; A must rank first and its best
            // shift must be −4, undoing the +4.
            var simple = search(SearchKind.Simple, spectrum("Unknown", peaksA, null, 4, 40, 7));
            Assert.Equal("A", simple.AlgorithmResult.ResultLists[0].OrderByDescending(x => x.BetterHQI).First().Caption);
            Assert.Equal(-4, simple.AlgorithmResult.ResultLists[0].Single(x => x.Caption == "A").ShiftResultOrNull.BestShiftWavenumbers, 0);

            // Two search spectra; SearchSpectrumIndex tells which one a result belongs to: A to
            // the first, B to the second.
            var demix = search(SearchKind.Demix, spectrum("Unknown A", peaksA, null, 0, 40, 2), spectrum("Unknown B", peaksB, null, 0, 40, 3));
            var results = demix.AlgorithmResult.ResultLists.SelectMany(x => x).ToList();
            Assert.Equal(0, results.Single(x => x.Caption == "A").SearchSpectrumIndex);
            Assert.Equal(1, results.Single(x => x.Caption == "B").SearchSpectrumIndex);

            // A 60/40 mixture searched for two components; the best parent must hold A and B, with
            // A's share between 55 and 65 percent.
            var multi = search(SearchKind.Components_2, mixture(0.6));
            var best = multi.AlgorithmResult.ResultLists[0].Where(x => x.IsParent).OrderByDescending(x => x.BetterHQI).First();
            Assert.Equal(new[] { "A", "B" }, best.SubItems.Select(x => x.Caption).OrderBy(x => x));
            Assert.InRange(best.SubItems.Single(x => x.Caption == "A").MultiComponentPercentage, 55, 65);
        }

        [Fact]
        public void Search_MixtureInSubtractModeWithTwoMaskRanges()
        {
            createDatabaseWith("Minerals", spectrum("A", peaksA), spectrum("B", peaksB), spectrum("C", peaksC));
            var options = searchOptions();
            options.MultiComponentSubtractMode.Value = true;
            // After clearing, only the two ranges set next count; all six peaks of A and B lie
            // inside them, while 1400 to 1500 and below 300 are left out.
            options.SearchMaskVM.Mask.ClearMask();
            options.SearchMaskVM.Mask.SetMaskRange(new DoubleRange(300, 1400));
            options.SearchMaskVM.Mask.SetMaskRange(new DoubleRange(1500, 3000));

            // Here the mixture only has to appear among the parents, not first.
            var multi = search(options, SearchKind.Components_2, mixture(0.6));
            Assert.Contains(multi.AlgorithmResult.ResultLists[0].Where(x => x.IsParent), x => x.SubItems.Select(y => y.Caption).OrderBy(y => y).SequenceEqual(new[] { "A", "B" }));
        }

        [Fact]
        public void Search_WithoutLicenceUsesOnlyTheFirst250DatabaseSpectra()
        {
            var instance = createDatabaseWith("Large");
            var database = instance.Database.GetModifiableInterface();
            var searchSpectrum = ArbitrarySpacedHelper.CreateEquidistantRamanSpectrum(spectrum("A", peaksA));
            // Each sample gets the same spectrum with a fresh identifier, added straight to the
            // database without the add options.
            for (int i = 0; i < 260; i++)
                database.AddSample(Guid.NewGuid(), "S" + i).AddSpectralData(searchSpectrum with { Identifier = DatabaseIdentifier.CreateNew() }, DatabaseSpectrumKind.EquidistantSearchSpectrum);
            instance.Cache.Reset();

            Assert.False(DatabaseManager.IsTrueMatchLicensed);
            // The cache holds all 260, but the unlicensed provider hands out only 250.
            Assert.Equal(260, instance.Cache.GetUnpreparedSpectra(null, null).Count);
            Assert.Equal(250, Manager.DatabaseSpectraProvider.GetAllOriginalSearchSpectra().Count);
        }
    }

    public partial class TrueMatchTests
    {
        [Fact]
        public void Editor_EditsSamplePropertiesMergesSamplesAndComparesSingleSpectra()
        {
            var left = createDatabaseWith("Left", spectrum("A", peaksA), spectrum("B", peaksB));
            var right = createDatabaseWith("Right", spectrum("C", peaksC));
            // The two sample names show that createDatabaseWith made one sample per spectrum.
            Assert.Equal(new[] { "A", "B" }, left.Database.GetAllSamples().Select(x => x.SampleInfo.SampleName).OrderBy(x => x));

            var sampleA = new SampleEntry(left.Database.GetAllSamples().Single(x => x.SampleInfo.SampleName == "A"));
            var properties = new SampleProperties(Manager.DefaultOptions.SamplePropertyConfig);
            properties.SetIsModifiable(true);
            properties.AddProperty("Origin", SamplePropertyKind.String);
            // Only a modifiable properties set with the new String property and the selected
            // sample can take the value set next.
            properties.SetSelectedSample(sampleA);
            ((StringParameter)properties.VM.Properties.Single(x => x.Key == "Origin").Value).Value = "Brazil";
            // Applying writes the value to the database, where it is read back by key.
            properties.ApplyToSelectedSample();
            Assert.Equal("Brazil", left.Database.GetSampleByIDOrNull(sampleA.SampleID).GetPropertyReader().GetProperty<string>("Origin"));

            // What the merger does with a sample that only the left database holds.
            Assert.False(SampleComparer.AreSamplesEqual(sampleA.SampleID, left.Database, right.Database));
            // After the copy the comparer finds the sample equal in both databases, and the right
            // database holds A and C.
            SampleCopyer.CopyOrMoveSample(false, new SampleCopyer.FromTo(left.Database, right.Database, sampleA.SampleID, "A", false));
            Assert.True(SampleComparer.AreSamplesEqual(sampleA.SampleID, left.Database, right.Database));
            Assert.Equal(new[] { "A", "C" }, right.Database.GetAllSamples().Select(x => x.SampleInfo.SampleName).OrderBy(x => x));

            var comparison = new SingleComparison(Manager, new DatabaseAddOptionsVM(Manager.DefaultOptions));
            // An unknown with A's peaks shifted by +4 and noise 40, compared with A alone; the
            // text must show a best shift of −4.00.
            comparison.SetSearchSpectra(new SearchSpectra(new List<SearchSpectrum> { new SearchSpectrum(searchOptions(), spectrum("Unknown", peaksA, null, 4, 40)) }, searchOptions()));
            comparison.SetSelectedDatabaseSpectrum(left.Cache.GetUnpreparedSpectra(null, null).Single(x => x.Caption == "A"));
            comparison.UpdateHQI();
            Assert.Equal("Shift: -4.00 1/cm", comparison.VM.BestShiftText);
        }

        [Fact]
        public void Editor_AddingAGroupTooSmallForTheAddRegion_LeavesNoEmptySample()
        {
            var instance = createDatabaseWith("Minerals");
            var addOptions = new DatabaseAddOptionsVM(Manager.DefaultOptions);
            // A one-wavenumber add range, too small for the group's spectra.
            addOptions.AddMaskVM.Mask.SetMaskRange(new DoubleRange(1000, 1001));
            var group = new[] { spectrum("A1", peaksA), spectrum("A2", peaksA) }.Select(s => new SearchSpectrum(searchOptions(), s)).ToList();

            // What adding all spectra does with spectra that share one RRUFFID.
            var createSampleWithSearchSpectra = typeof(SampleHelper).GetMethod("CreateSampleWithSearchSpectra", BindingFlags.NonPublic | BindingFlags.Static);
            // Reflection wraps what the method throws in a TargetInvocationException; the inner
            // one is the range error.
            var thrown = Assert.Throws<TargetInvocationException>(() => createSampleWithSearchSpectra.Invoke(null, new object[] { group, addOptions, instance }));
            Assert.IsType<DataPreprocessing.RangeTooSmallException>(thrown.InnerException);

            // The failure leaves no sample behind, not even an empty one.
            Assert.Empty(instance.Database.GetAllSamples());
        }

        [Fact]
        public void Export_IsRefusedWithoutLicence()
        {
            createDatabaseWith("Minerals", spectrum("A", peaksA));
            var unknown = spectrum("Unknown", peaksA, null, 0, 40);
            var searchSpectra = new SearchSpectra(new List<SearchSpectrum> { new SearchSpectrum(searchOptions(), unknown) }, searchOptions());
            // The export works on search results, so a search is run and its results set first.
            searchSpectra.SetSearchResults(search(SearchKind.Simple, unknown));
            var databaseSearch = new DatabaseSearch(Manager, searchSpectra);

            // Were the export not refused, the file dialog would come next (no WPF here).
            DialogUnitTester.Run(() => databaseSearch.VM.DatabaseSearchExportVM.SaveAllResultsToASCIITableFileCommand.Execute(null),
                new ElvoTraDialogUnitTestSettings<string>(ElvoTraDialogResult.OK, message => Assert.Contains("License", message)));
        }

        /// <summary>
        /// ReportCreator.CreateReport passes WPF colours between its helpers, which Mono can't load;
        /// the report's header, footer and search information go through the same helpers here.
        /// </summary>
        [Fact]
        public void Report_WritesAReadablePdf()
        {
            // Two database spectra and a simple search give the search information that the
            // report's info text is built from.
            createDatabaseWith("Minerals", spectrum("A", peaksA), spectrum("B", peaksB));
            var result = search(SearchKind.Simple, spectrum("Unknown", peaksA, null, 0, 40));
            var settings = new ReportSettings(Manager.DefaultOptions.ReportSettings);
            var report = new PDFReport();
            // Header and footer come from the default report settings.
            PDFReportTrueMatchHelper.CreateHeaderAndFooterFromSettings(settings, report);
            PDFReportTrueMatchHelper.CreateInfoTextFromLastSearchInfo(settings, report, result.SearchInfo);

            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            report.Save(file);

            // PdfSharpCore must be able to open the saved file, and it holds one page.
            using (var pdf = PdfSharpCore.Pdf.IO.PdfReader.Open(file, PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Import))
                Assert.Equal(1, pdf.PageCount);
            File.Delete(file);
        }
    }

}
