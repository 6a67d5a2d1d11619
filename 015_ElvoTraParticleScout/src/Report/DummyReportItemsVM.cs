/*
 * Fills the report items view model with fixed sample content: a light blue caption background and
 * two rows of two captioned items each, built from dummy bars, pie and map view models. A layout
 * can then be shown without any calculated data.
 */
using System.Collections.Generic;

namespace ElvoTra.ParticleScout.Report
{
    public class DummyReportItemsVM : ReportItemsVM
    {
        public DummyReportItemsVM()
        {
            CaptionBackground = System.Windows.Media.Colors.LightBlue;

            Items = new List<List<ReportItemVM>>
            {
                new()
                {
                    new ReportItemVM { ItemVM = new DummyBarsVM(), Caption = "Test Caption 1"},
                    new ReportItemVM { ItemVM = new DummyPieVM(), Caption = "Small"}
                },
                new ()
                {
                    new ReportItemVM{ ItemVM = new DummyMapVM(), Caption = "A large caption with some more words"},
                    new ReportItemVM { ItemVM = new DummyPieVM(), Caption = "Test Caption 23023"},
                }
            };
        }
    }
}
