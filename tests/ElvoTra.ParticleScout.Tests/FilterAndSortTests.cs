/*
 * Exercises the particle manager's pipeline on five particles. A formula set on FormulaEditor
 * becomes an ExpressionParserFilter, SortSettingsVM picks a property comparer, and
 * SortParticlesHelper orders the list before the filter runs over it. Another test checks where
 * particles lacking the sort property end up. The last test applies two default quick filters
 * through FlagChanger to set and clear flags.
 */
using System.Linq;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Formula;
using ElvoTra.ParticleScout.ParticleManager;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    public class FilterAndSortTests
    {
        /// <summary>
        /// Areas 10, 30, 60000, 100 and 45 go to P0 to P4, all but P3 are flagged, and only P4 has
        /// the low aspect ratio 0.2. Each call builds new particles, so flag changes in one test
        /// never reach another.
        /// </summary>
        private static Particle[] particles() => new[] { 10.0, 30, 60000, 100, 45 }.Select((area, i) =>
        {
            var particle = new Particle("P" + i) { IsFlagged = i != 3 };
            particle.Properties.Add(DefinedPropertyDescriptions.Area, area);
            particle.Properties.Add(DefinedPropertyDescriptions.AspectRatio, i == 4 ? 0.2 : 0.9);
            return particle;
        }).ToArray();

        private static string[] names(System.Collections.Generic.IEnumerable<Particle> aParticles) => aParticles.Select(x => x.Name).ToArray();

        [Fact]
        public void FormulaKeepsAndSortSettingsOrderTheParticles()
        {
            var all = particles().ToList();
            var editor = new FormulaEditor();
            // The filter variables come from the first particle, which carries the same properties
            // as the rest.
            editor.SetFilterVariables(FilterVariableCreator.Create(all[0]));
            editor.CurrentFormula = new FormulaCustomConfig("Area > 20 AND IsFlagged");
            var filter = editor.ExpressionParser.ParserAndError.ExpressionParserFilterOrNull;
            var sortSettings = new SortSettingsVM();
            sortSettings.UpdateSortComparers(SortComparerProvider.GetAllComparers(all[0]));
            sortSettings.SelectedComparer = sortSettings.PossibleComparers.Single(x => x.Name == DefinedPropertyDescriptions.Area.Name);

            // As ParticleManager does it: sort first, then filter the sorted list.
            Assert.Equal(new[] { "P2", "P4", "P1" }, names(filter.FilterAll(SortParticlesHelper.SortParticles(all, sortSettings.CurrentSettings))));
            // Reverse flips the comparer to smallest first.
            sortSettings.Reverse = true;
            Assert.Equal(new[] { "P1", "P4", "P2" }, names(filter.FilterAll(SortParticlesHelper.SortParticles(all, sortSettings.CurrentSettings))));

            // A formula that does not parse leaves no filter.
            editor.CurrentFormula = new FormulaCustomConfig("Area >");
            Assert.Null(editor.ExpressionParser.ParserAndError.ExpressionParserFilterOrNull);
        }

        [Fact]
        public void SortByAPropertyPutsParticlesWithoutItLast()
        {
            var all = particles().ToList();
            var withoutArea = new Particle("P5");
            withoutArea.Properties.Add(DefinedPropertyDescriptions.AspectRatio, 0.5);
            // It is inserted mid-list, so its place in the result comes from the sort alone.
            all.Insert(2, withoutArea);
            var sortSettings = new SortSettingsVM();
            sortSettings.UpdateSortComparers(SortComparerProvider.GetAllComparers(all[0]));
            sortSettings.SelectedComparer = sortSettings.PossibleComparers.Single(x => x.Name == DefinedPropertyDescriptions.Area.Name);

            // By area descending the order is P2, P3, P4, P1, P0, and P5, which has no area, comes
            // after all of them.
            Assert.Equal(new[] { "P2", "P3", "P4", "P1", "P0", "P5" }, names(SortParticlesHelper.SortParticles(all, sortSettings.CurrentSettings)));
        }

        [Fact]
        public void QuickFiltersFlagTheParticlesTheyKeep()
        {
            var all = particles().ToList();
            var variables = FilterVariableCreator.Create(all[0]);
            var quickFilters = new QuickFilterManager(new QuickFilterConfiguration { Filters = DefaultQuickFilterCreator.CreateAreaAndElongated().ToList() }).QuickFilters;
            var flagChanger = new FlagChanger();
            flagChanger.SetParticleList(all);

            // As a quick filter's flag commands do it (their command requery needs WPF).
            var areaRange = new ExpressionParserFilter(quickFilters.Single(x => x.FilterName == "Area Range").FilterExpression, variables);
            // FlagOnly flags exactly the kept P1, P3 and P4 and unflags P0 and P2, which shows
            // that the default area range excludes 10 and 60000.
            flagChanger.FlagOnly(areaRange.FilterAll(all));
            Assert.Equal(new[] { "P1", "P3", "P4" }, names(flagChanger.FlaggedParticles));
            var elongated = new ExpressionParserFilter(quickFilters.Single(x => x.FilterName == "Elongated").FilterExpression, variables);
            // Of the flagged particles, only P4, with aspect ratio 0.2, loses its flag.
            flagChanger.RemoveFlags(elongated.FilterAll(all));
            // This reads IsFlagged on the particles themselves, so FlagChanger must have written
            // the flags onto them.
            Assert.Equal(new[] { "P1", "P3" }, names(all.Where(x => x.IsFlagged)));
        }
    }
}
