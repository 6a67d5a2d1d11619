/*
 * Runs a database search of particle spectra against a custom database built during the test and
 * checks how search results become particle materials. The custom databases folder is emptied, and
 * a database named Polymers is created and filled with two synthetic reference spectra, PE and PP.
 * All its databases are then enabled for search. Three particle spectra are handed to
 * IntegratedTrueMatch and searched once simply and once for two components. ChooseResultVM
 * settings decide which result is returned for each spectrum index.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.TrueMatch;
using ElvoTra.TrueMatch;
using ElvoTra.TrueMatch.Contracts;
using ElvoTra.Base.Tests;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    /// <summary>
    /// The particle spectra searched against a custom database (unlicensed, in the suite's custom
    /// databases folder, emptied before and after). The search page's view model holds 019's
    /// spectrum viewer with its graph viewer, which needs WPF.
    /// </summary>
    public class TrueMatchTests
    {
        private static readonly double[] peaksA = { 520, 1000, 1600 }, peaksB = { 450, 1300, 2900 };

        /// <summary>
        /// Builds a spectrum of 1400 points every 2 1/cm from 200 to 2998 1/cm: a flat 50 plus a
        /// Gaussian of height 1000 at each peak. The first three peaks are scaled by aShareA and
        /// any further ones by 1 - aShareA, so peaksA followed by peaksB with 0.7 gives PE bands of
        /// 700 and PP bands of 300. The axis is stored as wavelengths for 532 nm excitation.
        /// </summary>
        private static ArbitrarySpacedRamanSpectrumDB spectrum(string aName, double[] aPeaks, double aShareA = 1)
        {
            var wavenumbers = Enumerable.Range(0, 1400).Select(i => 200 + 2.0 * i).ToArray();
            var y = wavenumbers.Select(w => (float)(50 + aPeaks.Select((p, k) => (k < 3 ? aShareA : 1 - aShareA) * 1000 * Math.Exp(-Math.Pow((w - p) / 8, 2))).Sum())).ToArray();
            return new ArbitrarySpacedRamanSpectrumDB(DatabaseIdentifier.CreateNew(), aName, 532, wavenumbers.Select(w => WavenumberConverter.WavenumberToNanometer(w, 532)).ToArray(), y);
        }

        [WpfFact]
        public void ParticleSpectraAreIdentifiedAgainstACustomDatabaseAndTheChosenComponentBecomesTheMaterial()
        {
            var customPath = ElvoTraDirectories.Instance.TrueMatch.CustomDatabasesPath;
            // Starting from an empty folder keeps databases left by an earlier run out of
            // LoadedDatabases, where Single expects exactly one.
            if (Directory.Exists(customPath))
                Directory.Delete(customPath, true);
            Directory.CreateDirectory(customPath);
            using (var infrastructure = TrueMatchInfrastructure.Create(false))
            {
                var manager = infrastructure.DatabaseManager;
                CustomDatabaseCreator.CreateNewDatabase("Polymers");
                manager.ApplyLoadedConfiguration();
                var instance = manager.ConfigurationVM.LoadedDatabases.Single();
                foreach (var s in new[] { spectrum("PE", peaksA), spectrum("PP", peaksB) })
                    SampleHelper.CreateSampleWithSearchSpectrum(new SearchSpectrum(new DatabaseSearchOptionsVM(manager.DefaultOptions), s), new DatabaseAddOptionsVM(manager.DefaultOptions), instance);
                instance.Cache.Reset();
                manager.DatabaseSelection.VM.SearchSetEditorVMs.ForEach(editor => editor.Databases.ForEach(x => x.UseForSearch = true));

                // What TrueMatchModel hands over: the spectra of the flagged particles, in particle order.
                var trueMatch = new IntegratedTrueMatch(infrastructure);
                // Particle 1 carries the PP bands, Particle 2 the PE bands and Particle 3 the
                // 70/30 mix of both.
                trueMatch.SetSearchSpectra(new[] { spectrum("Particle 1", peaksB), spectrum("Particle 2", peaksA), spectrum("Particle 3", peaksA.Concat(peaksB).ToArray(), 0.7) }.ToList());
                search(trueMatch, SearchKind.Simple);
                // With no choice given, the simple search names index 0 PP and index 1 PE,
                // following the bands each particle carries.
                Assert.Equal(new[] { "PP", "PE" }, new[] { 0, 1 }.Select(i => trueMatch.GetResultBySearchSpectrumIndex(i, null).Name));

                search(trueMatch, SearchKind.Components_2);
                var choice = new ChooseResultVM(2);
                choice.ShowPercentagesInMix.Value = true;
                // With percentages shown, the mixed spectrum's name lists both components and
                // their weights with two decimals.
                Assert.Matches(@"^P[EP] \| P[EP] \(\d+\.\d\d% \| \d+\.\d\d%\)$", trueMatch.GetResultBySearchSpectrumIndex(2, choice.Result).Name);
                // Of the two components (70 % PE, 30 % PP) only PE reaches a minimum weight of 50 %.
                choice.MinimumWeightPercentage.Value = 50;
                // Each component kind is selected in turn, and a component below the minimum
                // weight gives null.
                var components = new[] { MultiComponentResultKind.Component1, MultiComponentResultKind.Component2 }.Select(kind =>
                {
                    choice.SelectedResult.Value = kind;
                    return trueMatch.GetResultBySearchSpectrumIndex(2, choice.Result);
                }).ToList();
                Assert.Equal("PE", components.Single(x => x != null).Name);
                Assert.True(components.Single(x => x != null).DatabaseSearchResult.HQI > 0);
            }
            // This line runs only when every assertion has passed; the deletion at the start
            // clears anything left behind.
            Directory.Delete(customPath, true);
        }

        /// <summary>
        /// Takes the combined database search and stores its results on the search spectra.
        /// DatabaseSearchOrNull is dereferenced directly, so a null search throws
        /// NullReferenceException.
        /// </summary>
        private static void search(IntegratedTrueMatch aTrueMatch, SearchKind aKind)
        {
            var databaseSearch = aTrueMatch.DatabaseCombined.DatabaseSearchOrNull;
            aTrueMatch.SearchSpectra.SetSearchResults(databaseSearch.CalculateSearch(aKind, null, new SilentProgress()));
        }

    }
}
