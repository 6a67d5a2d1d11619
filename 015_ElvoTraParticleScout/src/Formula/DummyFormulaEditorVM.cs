using ElvoTra.ParticleScout.Formula.UIEditor;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// ViewModel test class for the filter editor with formula filter.
    /// </summary>
    public class DummyFormulaEditorCustomVM : FormulaEditorVM
    {
        /// <summary>
        /// Uses formula filter and not the user-friendly UI one.
        /// </summary>
        public DummyFormulaEditorCustomVM()
        {
            // Design-time instance showing the free-text editor; the sub-editor VM is still
            // created so bindings into it have a target.
            FormulaUIEditorVM = new FormulaUIEditorVM();
            FilterExpression = "Area > 5";
        }
    }

    /// <summary>
    /// ViewModel test class for the filter editor with UI filter.
    /// </summary>
    public class DummyFormulaEditorUIVM : FormulaEditorVM
    {
        /// <summary>
        /// Using the user friendly <see cref="FormulaUIEditorVM"/>.
        /// </summary>
        public DummyFormulaEditorUIVM()
        {
            FormulaUIEditorVM = new FormulaUIEditorVM();
            // Gives the wizard sample parameters so the designer shows filled input fields.
            FormulaUIEditorVM.UsedParametersVM = new DummyFormulaUIParametersVM();
            ShowUIEditor = true;
        }
    }

    /// <summary>
    /// ViewModel test class for the filter editor with empty user friendly UI filter.
    /// </summary>
    public class DummyFormulaEditorEmptyVM : FormulaEditorVM
    {
        /// <summary>
        /// Using the user friendly <see cref="FormulaUIEditorVM"/>.
        /// </summary>
        public DummyFormulaEditorEmptyVM()
        {
            // Same as the UI variant but without parameters, to preview the empty wizard.
            FormulaUIEditorVM = new FormulaUIEditorVM();
            ShowUIEditor = true;
        }
    }
}
