using System.Linq;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Formula;
using ElvoTra.ParticleScout.Formula.UIEditor;
using ElvoTra.ParticleScout.ParticleManager;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    // The filter, sort, quick filter and flag view models use ElvoTra.Base's ActionCommand, whose key
    // gesture needs WPF (absent under Mono): these tests take the parts under them, as ParticleManager
    // joins them.
    public class FilterAndSortTests
    {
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
            var all = particles();
            var filter = new ExpressionParserFilter("Area > 20 AND IsFlagged", FilterVariableCreator.Create(all[0]));
            var area = SortComparerProvider.GetAllComparers(all[0]).Single(x => x.Name == DefinedPropertyDescriptions.Area.Name);

            // As ParticleManager does it: sort first, then filter the sorted list.
            var sorted = SortParticlesHelper.SortParticles(all.ToList(), new SortSettings(false, area));
            Assert.Equal(new[] { "P2", "P4", "P1" }, names(filter.FilterAll(sorted)));
            Assert.Equal(new[] { "P1", "P4", "P2" }, names(filter.FilterAll(SortParticlesHelper.SortParticles(all.ToList(), new SortSettings(true, area)))));
        }

        [Fact]
        public void QuickFiltersGiveTheirFormulas()
        {
            var all = particles();
            var quickFilters = DefaultQuickFilterCreator.CreateAreaAndElongated();
            var variables = FilterVariableCreator.Create(all[0]);

            var areaRange = new ExpressionParserFilter(FormulaStringCreator.ConfigToFormulaString(quickFilters[0].Formula), variables);
            Assert.Equal(new[] { "P1", "P3", "P4" }, names(areaRange.FilterAll(all)));
            var elongated = new ExpressionParserFilter(FormulaStringCreator.ConfigToFormulaString(quickFilters[1].Formula), variables);
            Assert.Equal(new[] { "P4" }, names(elongated.FilterAll(all)));

            var flagged = new ExpressionParserFilter(FormulaStringCreator.ConfigToFormulaString(new FormulaUIParamsConfig { Params = { new FormulaParamBoolConfig("IsFlagged") { IsSet = false } } }), variables);
            Assert.Equal(new[] { "P3" }, names(flagged.FilterAll(all)));
        }
    }
}
