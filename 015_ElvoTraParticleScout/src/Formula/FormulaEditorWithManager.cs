using ElvoTra.Base;
using System.Collections.Generic;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Formula.UIEditor;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// Creates one <see cref="FormulaEditor"/> with filter management consisting of <see cref="QuickFilterManager"/>.
    /// </summary>
    public class FormulaEditorWithManager
    {
        /// <summary>
        /// Manages the filters
        /// </summary>
        public readonly QuickFilterManager Manager;
        /// <summary>
        /// The parameter and formula editor that <see cref="Manager"/> uses.
        /// </summary>
        public readonly FormulaEditor FormulaEditor;

        /// <summary>
        /// MVVM
        /// </summary>
        public readonly FormulaEditorWithManagerVM VM = new FormulaEditorWithManagerVM();

        /// <summary>
        /// Creates a new <see cref="QuickFilterManager"/> with given <paramref name="aConfig"/> and one <see cref="FormulaEditor"/>.
        /// </summary>
        public FormulaEditorWithManager(QuickFilterConfiguration aConfig)
        {
            Manager = new QuickFilterManager(aConfig);
            FormulaEditor = new FormulaEditor();
            // A missing stored formula falls back to an empty custom formula so CurrentFormula is
            // never null here.
            FormulaEditor.CurrentFormula = aConfig.LastFormula ?? new FormulaCustomConfig("");

            // Every editor change is written straight into the settings object and offered to the
            // manager as the template for the next new quick filter.
            FormulaEditor.OnFormulaChanged += () =>
            {
                aConfig.LastFormula = FormulaEditor.CurrentFormula;
                Manager.NewFilterExpressionAndUIConfig = FormulaEditor.CurrentFormula;
            };
            // Seeds the template once, because the handler above only runs on later changes.
            Manager.NewFilterExpressionAndUIConfig = FormulaEditor.CurrentFormula;

            VM.QuickFilterManagerVM = Manager.VM;
            VM.FormulaEditorVM = FormulaEditor.VM;
            VM.UseQuickFilterCommand = new ActionCommand<QuickFilterVM>(p => useQuickFilter(p));
        }

        /// <summary>
        /// Generates filter code completion and variables.
        /// </summary>
        public void SetFilterVariables(IEnumerable<ExpressionParserVariable> aFilterVariables)
        {
            // Both editors need the variables: the manager has its own separate FormulaEditor for
            // editing the selected quick filter.
            Manager.SetFilterVariables(aFilterVariables);
            FormulaEditor.SetFilterVariables(aFilterVariables);
        }

        private void useQuickFilter(QuickFilterVM aQuickFilterVM)
        {
            // Assigning the quick filter's config fires OnFormulaChanged, which also updates
            // LastFormula and the new-filter template.
            FormulaEditor.CurrentFormula = aQuickFilterVM.FormulaConfig;
        }
    }
}
