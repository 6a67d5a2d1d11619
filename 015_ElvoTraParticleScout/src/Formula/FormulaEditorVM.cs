using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Formula.UIEditor;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// MVVM for formula editor.
    /// </summary>
    public class FormulaEditorVM : VMBase
    {
        /// <summary>
        /// Defaults are empty strings rather than null so FilterExpressionPresentAndNoError starts
        /// false without a null check.
        /// </summary>
        private string filterExpression = "";
        private bool showUIEditor = false;
        private List<string> possibleFilterVariables = new List<string>();
        private string filterErrorText = "";
        private bool showAllWizardParametersPopup;

        /// <summary>
        /// The user-entered filter expression.
        /// </summary>
        public string FilterExpression { get { return filterExpression; } set { if (filterExpression != value) { filterExpression = value; PropChanged(nameof(FilterExpression)); Changed(nameof(FilterExpressionPresentAndNoError)); } } }

        /// <summary>
        /// Toggle between showing the custom filter editor and the GUI filter editor.
        /// </summary>
        public bool ShowUIEditor { get { return showUIEditor; } set { if (showUIEditor != value) { showUIEditor = value; PropChanged(nameof(ShowUIEditor)); } } }

        /// <summary>
        /// The ViewModel of the user-friendly wizard with different input fields.
        /// </summary>
        public FormulaUIEditorVM FormulaUIEditorVM { get; set; }

        /// <summary>
        /// Shows error in formula.
        /// </summary>
        public string FilterErrorText { get { return filterErrorText; } set { if (filterErrorText != value) { filterErrorText = value; PropChanged(nameof(FilterErrorText)); Changed(nameof(FilterExpressionPresentAndNoError)); } } }

        /// <summary>
        /// True if formula isn't empty and has no error.
        /// </summary>
        public bool FilterExpressionPresentAndNoError => !string.IsNullOrWhiteSpace(FilterExpression) && string.IsNullOrWhiteSpace(FilterErrorText);

        /// <summary>
        /// Possible Filter Variables.
        /// </summary>
        public List<string> PossibleFilterVariables { get { return possibleFilterVariables; } set { if (possibleFilterVariables != value) { possibleFilterVariables = value; PropChanged(nameof(PossibleFilterVariables)); } } }

        /// <summary>
        /// User clicked on a <see cref="PossibleFilterVariables"/>.
        /// </summary>
        public ActionCommand<string> UsePossibleFilterVariableCommand { get; set; }

        /// <summary>
        /// Toggles between custom formula writing and using the UI.
        /// </summary>
        public ActionCommand ToggleCustomOrUIFormulaCommand { get; set; }

        /// <summary>
        /// Toggle to show all possible filter variables in a popup.
        /// </summary>
        public bool ShowAllWizardParametersPopup { get { return showAllWizardParametersPopup; } set { if(showAllWizardParametersPopup != value) { showAllWizardParametersPopup = value; PropChanged(nameof(ShowAllWizardParametersPopup)); } } }
    }
}
