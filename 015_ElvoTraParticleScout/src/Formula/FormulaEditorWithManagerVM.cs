using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// MVVM for <see cref="FormulaEditorWithManager"/>.
    /// </summary>
    public class FormulaEditorWithManagerVM : VMBase
    {
        /// <summary>
        /// Use filter from quick filter VM.
        /// </summary>
        public ActionCommand<QuickFilterVM> UseQuickFilterCommand { get; set; }

        /// <summary>
        /// The <see cref="FormulaEditor"/>.
        /// </summary>
        public FormulaEditorVM FormulaEditorVM { get; set; }

        /// <summary>
        /// The <see cref="QuickFilterManager"/>.
        /// </summary>
        public QuickFilterManagerVM QuickFilterManagerVM { get; set; }
    }
}
