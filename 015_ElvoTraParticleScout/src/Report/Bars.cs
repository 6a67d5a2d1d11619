/*
 * Builds a bar chart view model from report results. Parts are removed by the display settings,
 * then the results are either inverted or have their last groups combined into "Others". Each
 * coloured group then gets one value, which can be normalized. Size and legend come from the XML
 * settings. BarVM and BarsVM are plain data for the view; DummyBarsVM is the design-time instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Report.CategoryCounter;
using ElvoTra.ParticleScout.Report.XmlClasses;

namespace ElvoTra.ParticleScout.Report
{
    /// <summary>
    /// One bar for each coloured group: the number of its particles, or with a ValueCategory that
    /// category's value in the group. Filtering and grouping are those of the pie.
    /// </summary>
    static class Bars
    {
        public static BarsVM CalculateAndGetVM(XmlBars aXmlBars, Results aResults)
        {
            aResults = ResultsHelper.RemovePartsByDisplaySettings(aResults, aXmlBars);
            // With InvertData the trailing groups are not merged into "Others".
            aResults = aXmlBars.InvertData ? ResultsHelper.Invert(aResults) : ResultsHelper.CombineLastGroups(aResults, "Others");

            var valueStringFormat = aXmlBars.ValueStringFormatOrNull;
            // A blank name means particles are counted; a name that is not found throws.
            var category = string.IsNullOrWhiteSpace(aXmlBars.ValueCategoryOrNull) ? null : aResults.GetCategoryByNameOrThrow(aXmlBars.ValueCategoryOrNull);
            if (category != null && string.IsNullOrWhiteSpace(valueStringFormat))
            {
                // Without its own format the bars use the category's format, which may also be
                // null.
                valueStringFormat = category.StringFormatOrNull;
            }

            // Groups without a colour get no bar and no legend entry.
            var groups = aResults.Groups.Where(x => x.ColorOrNull != null).ToList();
            // GroupCounts follows the full Groups list, so IndexOf maps a coloured group back to
            // it. With groups A (red), B (no colour) and C (blue), C reads GroupCounts[2].
            var values = groups.Select(x => category == null ? x.GroupObjects.Count : category.GroupCounts[aResults.Groups.IndexOf(x)].Count).ToList();
            var sum = values.Sum();
            // The sum check skips normalizing when all values are zero.
            if (aXmlBars.Normalize && sum != 0)
            {
                values = values.Select(x => x / sum).ToList();
            }

            var bars = groups.Select((x, i) => new BarVM { Name = x.GroupName, Value = values[i], ValueString = values[i].ToStringInvariant(valueStringFormat), Color = x.ColorOrNull.Value }).ToList();
            // Width and height are clamped to 4..4000, so 5000 becomes 4000 and 0 becomes 4. The
            // legend entries repeat each bar's name, colour and value text.
            return new BarsVM
            {
                Bars = bars,
                // Limits as for the pie, against memory issues.
                Width = System.Math.Max(4, System.Math.Min(4000, aXmlBars.Width)),
                Height = System.Math.Max(4, System.Math.Min(4000, aXmlBars.Height)),
                BarWidth = aXmlBars.BarWidth,
                XAxisLabelRotation = aXmlBars.XAxisLabelRotation,
                LegendVM = LegendVM.CreateOrNull(aXmlBars.LegendType, bars.Select(x => new LegendEntryVM { Name = x.Name, Color = x.Color, ValueString = x.ValueString }).ToList()),
            };
        }
    }

    /// <summary>
    /// One bar as the view shows it; Color is the group's colour.
    /// </summary>
    class BarVM : VMBase
    {
        public string Name { get; set; }
        public double Value { get; set; }
        public string ValueString { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>
    /// Bars are in group order; Width and Height are already clamped.
    /// </summary>
    class BarsVM : VMBase
    {
        public List<BarVM> Bars { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double BarWidth { get; set; }
        public double XAxisLabelRotation { get; set; }
        public LegendVM LegendVM { get; set; }
    }

    /// <summary>
    /// Design-time sample with three bars.
    /// </summary>
    class DummyBarsVM : BarsVM
    {
        /// <summary>
        /// Fixed sample values that need no report results.
        /// </summary>
        public DummyBarsVM()
        {
            Bars = new List<BarVM>
            {
                new BarVM { Name = "PE", Value = 12, ValueString = "12", Color = Colors.Red },
                new BarVM { Name = "PP", Value = 7, ValueString = "7", Color = Colors.Blue },
                new BarVM { Name = "Others", Value = 3, ValueString = "3", Color = Colors.LightGray },
            };
            Width = 500;
            Height = 300;
            BarWidth = 0.7;
            XAxisLabelRotation = 45;
            LegendVM = new DummyLegendVM();
        }
    }
}
