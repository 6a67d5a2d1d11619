using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Report.CategoryCounter;
using ElvoTra.ParticleScout.Report.XmlClasses;

namespace ElvoTra.ParticleScout.Report
{
    /// <summary>
    /// A table with one row for each group and one column for each category, each cell holding the
    /// category's value in that group, formatted with the category's StringFormat.
    /// </summary>
    static class Table
    {
        public static TableVM CalculateAndGetVM(XmlTable aXmlTable, Results aResults)
        {
            // Display settings are applied first and the optional inversion runs on the reduced
            // results. Both steps assign a new value to aResults instead of changing the caller's
            // reference.
            aResults = ResultsHelper.RemovePartsByDisplaySettings(aResults, aXmlTable);
            if (aXmlTable.InvertData)
            {
                aResults = ResultsHelper.Invert(aResults);
            }

            return new TableVM
            {
                Headers = new[] { aResults.GroupsCategoryName ?? "" }.Concat(aResults.Categories.Select(x => x.CategoryName)).ToList(),
                Rows = aResults.Groups.Select((group, i) => new TableRowVM
                {
                    GroupName = group.GroupName,
                    Color = group.ColorOrNull,
                    Cells = aResults.Categories.Select(x => x.GroupCounts[i].Count.ToStringInvariant(x.StringFormatOrNull)).ToList(),
                }).ToList(),
                ColumnWidth = aXmlTable.ColumnWidth,
                MasterColumnWidth = aXmlTable.MasterColumnWidth,
                HeadingColorOpacity = aXmlTable.HeadingColorOpacity,
                CellBackground = ColorHelper.BrushFromStringOrNull(aXmlTable.CellBackgroundOrNull),
                CellBorderColor = ColorHelper.BrushFromStringOrNull(aXmlTable.CellBorderColorOrNull),
                CellBorderThickness = aXmlTable.CellBorderThicknessOrNull.ConvertStringToThicknessOrDefault(new Thickness(1)),
                CellPadding = aXmlTable.CellPaddingOrNull.ConvertStringToThicknessOrDefault(new Thickness(2)),
            };
        }
    }

    class TableRowVM : VMBase
    {
        public string GroupName { get; set; }
        public Color? Color { get; set; }
        public List<string> Cells { get; set; }
    }

    class TableVM : VMBase
    {
        public List<string> Headers { get; set; }
        public List<TableRowVM> Rows { get; set; }
        public double ColumnWidth { get; set; }
        public double MasterColumnWidth { get; set; }
        public double HeadingColorOpacity { get; set; }
        public Brush CellBackground { get; set; }
        public Brush CellBorderColor { get; set; }
        public Thickness CellBorderThickness { get; set; }
        public Thickness CellPadding { get; set; }
    }
}
