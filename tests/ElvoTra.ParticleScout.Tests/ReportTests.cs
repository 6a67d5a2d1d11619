/*
 * Checks that a report script groups particles by material and counts them per category. Six
 * particles are built with an area and, for five of them, a material. The script is parsed into
 * its single data element, from which CategoryCounterParticles.CreateResults fills the groups and
 * category counts. Bars.CalculateAndGetVM then turns those results and the script's Bars element
 * into bar values.
 */
using System.Linq;
using System.Threading;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Report;
using ElvoTra.ParticleScout.Report.XmlClasses;
using ElvoTra.Base.Tests;
using Xunit;

namespace ElvoTra.ParticleScout.Tests
{
    public class ReportTests
    {
        private const string script = @"<ElvoTra>
  <Data GroupCategoryName=""Material"">
    <DynamicGroup NameExpression=""Material"" Condition=""HasMaterial"" />
    <Category Name=""Count"" />
    <Category Name=""Large"" Condition=""Area > 15"" />
    <Category Name=""Total Area"" Count=""Sum(Area)"" />
    <Pie />
    <Bars ValueCategory=""Large"" />
  </Data>
</ElvoTra>";

        [WpfFact]
        public void ScriptGroupsParticlesIntoCategoriesWithPieAndBarCounts()
        {
            var particles = new[] { ("PE", 10.0), ("PP", 5), ("PE", 20), ("PE", 30), ("PP", 100), (null, 50) }.Select((x, i) =>
            {
                var particle = new Particle("P" + i);
                particle.Properties.Add(DefinedPropertyDescriptions.Area, x.Item2);
                // The particle with a null material gets no spectrum entry and so fails the
                // HasMaterial condition, which is why only the PE and PP groups appear.
                if (x.Item1 != null)
                    particle.ParticleSpectrumList.Add(new SpectrumAndMaterial { Material = new Material(x.Item1) });
                return particle;
            }).ToList();
            // Single requires the script to hold exactly one Data element.
            var data = XmlRoot.FromElvoTraXml(script).AllDataElements.Single();

            var results = CategoryCounterParticles.CreateResults(particles, data, CancellationToken.None);

            // The pie shows the particles of each group.
            Assert.Equal(new[] { "PE", "PP" }, results.Groups.Select(x => x.GroupName));
            Assert.Equal(new[] { 3, 2 }, results.Groups.Select(x => x.GroupObjects.Count));
            // PE areas 10 + 20 + 30 = 60; PP areas 5 + 100 = 105.
            Assert.Equal(new[] { 60.0, 105 }, results.GetCategoryByNameOrThrow("Total Area").GroupCounts.Select(x => x.Count));

            // The cast expects the Bars element at index 1, and Pie comes before it in the script.
            var bars = Bars.CalculateAndGetVM((XmlBars)data.DisplayElements[1], results);
            Assert.Equal(new[] { "PE", "PP" }, bars.Bars.Select(x => x.Name));
            // The bars use the Large category, so only areas above 15 count: PE has 20 and 30 (2)
            // and PP has 100 (1).
            Assert.Equal(new[] { 2.0, 1 }, bars.Bars.Select(x => x.Value));
        }
    }
}
