/*
 * Holds legend data for report charts. CreateOrNull turns a legend type and a list of entries into
 * a LegendVM, returns null when the type is None, and sets ShowValues only for NameAndValue.
 * DummyLegendVM fills in two fixed sample entries, and LegendEntryVM carries one name, color and
 * preformatted value text.
 */
using System.Collections.Generic;
using System.Windows.Media;
using ElvoTra.ParticleScout.Report.XmlClasses;

namespace ElvoTra.ParticleScout.Report
{
    public class LegendVM : ElvoTra.Base.VMBase
    {
        public List<LegendEntryVM> LegendEntries { get; set; }
        public bool ShowValues { get; set; }

        /// <summary>
        /// The entry list is stored as given, not copied, so later changes to that list show up in
        /// the legend.
        /// </summary>
        public static LegendVM CreateOrNull(XmlLegendType aLegendType, List<LegendEntryVM> aLegendEntries) 
        {
            if(aLegendType == XmlLegendType.None)
            {
                return null;
            }

            return new LegendVM
            {
                LegendEntries = aLegendEntries,
                ShowValues = aLegendType == XmlLegendType.NameAndValue
            };
        }
    }

    public class DummyLegendVM : LegendVM
    {
        public DummyLegendVM()
        {
            LegendEntries = new List<LegendEntryVM>
            {
                new LegendEntryVM { Name = "PET", Color = Colors.Red, ValueString = "27 %"},
                new LegendEntryVM { Name = "PMMA", Color = Colors.Blue, ValueString = "73 %"}
            };
            ShowValues = true;
        }
    }

    public class LegendEntryVM : ElvoTra.Base.VMBase
    {
        public string Name { get; set; }
        public string ValueString { get; set; }
        public Color Color { get; set; }
    }
}
