using ElvoTra.ParticleScout.Formula.UIEditor;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// Classes for XAML designer.
    /// </summary>
    public class DummyQuickFilterManagerVM : QuickFilterManagerVM
    {
        /// <summary>
        /// Create.
        /// </summary>
        public DummyQuickFilterManagerVM()
        {
            // Sample entry for the XAML designer.
            QuickFilters.Add(new QuickFilterVM("Test Name", new FormulaCustomConfig("Name = 1")));
        }
    }
}
