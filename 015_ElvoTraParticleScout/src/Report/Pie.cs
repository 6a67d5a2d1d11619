/*
 * Builds the view model for a report pie chart. CalculateAndGetVM applies the same filtering and
 * the same inversion or "Others" step as the map. Then, inside one UI-thread Dispatcher call, it
 * collects the groups that have a color, computes a value and formatted value text for each, and
 * creates one PieSegmentItemWithValueString per group plus a matching legend entry. The XML width
 * and height are clamped, the label style enums are mapped to the PieVM show flags, and the border
 * settings are copied. DummyPieVM provides a fixed set of sample segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ElvoTra.ParticleScout.Report.CategoryCounter;
using ElvoTra.ParticleScout.Report.XmlClasses;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report
{
    class Pie
    {
        public static PieVM CalculateAndGetVM(XmlPie aXmlPie, Results aResults)
        {
            aResults = ResultsHelper.RemovePartsByDisplaySettings(aResults, aXmlPie);

            if (aXmlPie.InvertData)
            {
                aResults = ResultsHelper.Invert(aResults);
            }
            else
            {
                aResults = ResultsHelper.CombineLastGroups(aResults, "Others");
            }

            PieVM vm = null;

            // All brushes and segment items are created inside this synchronous Invoke, so they
            // belong to the UI thread; vm is assigned there before Invoke returns.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var groups = new List<GroupWithColor>();

                var groupIndicesWithColor = new List<int>();
                var currentGroupIndex = 0;
                // Like Map, this skips groups without a colour and keeps the coloured groups
                // after them in the pie and the legend.
                foreach (var group in aResults.Groups)
                {
                    if (group.ColorOrNull == null)
                    {
                        continue;
                    }

                    // GroupIndex is the position among colored groups only: with groups A (no
                    // color), B and C, it is 0 for B and 1 for C.
                    groups.Add(new GroupWithColor(group, group.ColorOrNull.Value, currentGroupIndex));
                    currentGroupIndex++;
                    // The index in the whole group list, which can differ from currentGroupIndex
                    // when groups without a colour were skipped or the same group object appears twice.
                    groupIndicesWithColor.Add(aResults.Groups.IndexOf(group));
                }

                var groupsCounts = aResults.Categories.Select(x => x.GroupCounts).ToList();
                var renderableSerieses = new List<PieSegmentItemWithValueString>();

                foreach (var group in groups)
                {
                    // category.GroupCounts is indexed by position in the full aResults.Groups
                    // list, so the first-occurrence index is needed here, not GroupIndex.
                    var sortGroupIndex = aResults.Groups.IndexOf(group.Group);
                    double value = 0;
                    var valueStringFormat = aXmlPie.ValueStringFormatOrNull;

                    if (string.IsNullOrWhiteSpace(aXmlPie.ValueCategoryOrNull))
                    {
                        // Counts every entry of GroupObjects, duplicates included, whereas Map
                        // counts distinct objects.
                        value = group.Group.GroupObjects.Count;
                    }
                    else
                    {
                        // The category lookup is repeated for every group, and an unknown name
                        // throws, which aborts the whole Invoke.
                        var category = aResults.GetCategoryByNameOrThrow(aXmlPie.ValueCategoryOrNull);
                        value = category.GroupCounts[sortGroupIndex].Count;
                        // A format given in the XML takes priority; the category's own format is
                        // the fallback.
                        if (string.IsNullOrWhiteSpace(valueStringFormat))
                        {
                            valueStringFormat = category.StringFormatOrNull;
                        }
                    }

                    // Value holds the raw number, and ValueString holds the formatted text that is
                    // reused for the legend below.
                    var renderableSeries = new PieSegmentItemWithValueString
                    {
                        Name = group.Group.GroupName,
                        Value = value,
                        Fill = new SolidColorBrush(group.Color),
                        ValueString = value.ToStringInvariant(valueStringFormat)
                    };

                    renderableSerieses.Add(renderableSeries);
                }

                // Both sizes are clamped to 4..4000 and written back into aXmlPie; for example, 0
                // x 9000 becomes 4 x 4000.
                aXmlPie.Width = Math.Max(4, Math.Min(4000, aXmlPie.Width));  // avoid memory issues
                aXmlPie.Height = Math.Max(4, Math.Min(4000, aXmlPie.Height)); // avoid memory issues
                vm = new PieVM();
                vm.Width = aXmlPie.Width;
                vm.Height= aXmlPie.Height;
                // Label style mapping: None hides that label, Name shows names only, Value sets
                // only the percentages flag, and NameAndValue sets both; e.g. Outside = Value and
                // Inside = None makes ShowOutsideLabel and ShowOutsidePercentages true and all
                // inside flags false.
                vm.ShowOutsideLabel = aXmlPie.OutsideLabelStyle != XmlPieLabelStyle.None;
                vm.ShowInsideLabel = aXmlPie.InsideLabelStyle != XmlPieLabelStyle.None;
                vm.ShowOutsideNames = aXmlPie.OutsideLabelStyle == XmlPieLabelStyle.Name || aXmlPie.OutsideLabelStyle == XmlPieLabelStyle.NameAndValue;
                vm.ShowInsideNames = aXmlPie.InsideLabelStyle == XmlPieLabelStyle.Name || aXmlPie.InsideLabelStyle == XmlPieLabelStyle.NameAndValue;
                vm.ShowOutsidePercentages = aXmlPie.OutsideLabelStyle == XmlPieLabelStyle.Value || aXmlPie.OutsideLabelStyle == XmlPieLabelStyle.NameAndValue;
                vm.ShowInsidePercentages = aXmlPie.InsideLabelStyle == XmlPieLabelStyle.Value || aXmlPie.InsideLabelStyle == XmlPieLabelStyle.NameAndValue;
                vm.BorderThickness = aXmlPie.BorderThickness;
                vm.BorderColor = ColorHelper.BrushFromStringOrNull(aXmlPie.BorderColorOrNull);
                vm.PieSegments = new System.Collections.ObjectModel.ObservableCollection<SciChart.Charting.Visuals.IPieSegmentViewModel>(renderableSerieses);

                // Legend entries pair each group with the element of renderableSerieses at the
                // same index, which holds because both lists are built from groups one to one and
                // in order.
                var legendEntries = groups.Select((x, i) => new LegendEntryVM { Name = x.Group.GroupName, Color = x.Color, ValueString = renderableSerieses[i].ValueString }).ToList();
                vm.LegendVM = LegendVM.CreateOrNull(aXmlPie.LegendType, legendEntries);
            });

            return vm;
        }

        /// <summary>
        /// Pairs a group with its non-null color and its position among the colored groups.
        /// </summary>
        private class GroupWithColor
        {
            public GroupWithColor(Results.Group aGroup, Color aColor, int aGroupIndex)
            {
                Group = aGroup;
                Color = aColor;
                GroupIndex = aGroupIndex;
            }

            public Results.Group Group { get; }
            public Color Color { get; }
            public int GroupIndex { get; }
        }
    }

    /// <summary>
    /// Adds the formatted value text next to the segment's numeric Value.
    /// </summary>
    public class PieSegmentItemWithValueString : SciChart.Charting.Visuals.PieSegmentItem
    {
        public string ValueString { get; set; }
    }

    /// <summary>
    /// Plain auto-properties with no change notification; Pie.CalculateAndGetVM sets all values
    /// once inside its Dispatcher call.
    /// </summary>
    class PieVM : ElvoTra.Base.VMBase
    {
        public System.Collections.ObjectModel.ObservableCollection<SciChart.Charting.Visuals.IPieSegmentViewModel> PieSegments { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool ShowOutsideNames { get; set; }
        public bool ShowOutsidePercentages { get; set; }
        public bool ShowOutsideLabel { get; set; }
        public bool ShowInsideNames { get; set; }
        public bool ShowInsidePercentages { get; set; }
        public bool ShowInsideLabel { get; set; }
        public double BorderThickness { get; set; }
        public System.Windows.Media.Brush BorderColor { get; set; }

        public LegendVM LegendVM { get; set; }
    }

    class DummyPieVM : PieVM
    {
        /// <summary>
        /// Nineteen fixed sample segments: the first is selected, fifteen have value 1, and only
        /// the last, which has a long name, has a ValueString; the values total 105.
        /// </summary>
        public DummyPieVM()
        {
            PieSegments = new System.Collections.ObjectModel.ObservableCollection<SciChart.Charting.Visuals.IPieSegmentViewModel>()
            { 
                new PieSegmentItemWithValueString() { IsSelected = true, Fill = System.Windows.Media.Brushes.Red, Name = "Test1", Value = 10 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.Lime, Name = "Test2", Value = 20 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.LightCoral, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.Lime, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.LightCoral, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.Lime, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.LightCoral, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.Lime, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.LightCoral, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.Lime, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.LightCoral, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.Lime, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.LightCoral, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.Lime, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.LightCoral, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.Lime, Name = "Test2", Value = 1 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.LightCoral, Name = "Test2", Value = 1 }, 

                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.Blue, Name = "Test22", Value = 20 }, 
                new PieSegmentItemWithValueString() { Fill = System.Windows.Media.Brushes.Violet, Name = "Test3 mit einem ziemlich langen String gelle", Value = 40, ValueString = "ValueString" } 
            };

            // The name flags stay false, so only the outside and inside labels and the outside
            // percentages are switched on.
            Width = 600;
            Height = 400;
            ShowOutsideLabel = true;
            ShowInsideLabel = true;
            ShowOutsidePercentages = true;
            BorderColor = System.Windows.Media.Brushes.White;
            BorderThickness = 2;

            LegendVM = new DummyLegendVM();
        }
    }
}
