/*
 * Keeps a free-text filter expression and a structured UI editor in sync, and feeds the active
 * expression into the shared ExpressionParser. The isCustomFormula flag records which side is
 * authoritative: typing sets it, while UI editor changes with at least one used parameter clear
 * it. ShowUIEditor mirrors this flag. Every path ends in useNewFilterExpression, which pushes the
 * text into the parser, refreshes the error text and raises OnFormulaChanged. SetFilterVariables
 * supplies the parser, the clickable variable list and the UI editor parameters with the available
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Formula.UIEditor;

namespace ElvoTra.ParticleScout.Formula
{
    public class FormulaEditor
    {
        private readonly FormulaUIEditor formulaUIEditor;
        private bool isCustomFormula;
        
        public ExpressionParserFilterWithErrorHandling ExpressionParser { get; } = new ExpressionParserFilterWithErrorHandling();
        public FormulaEditorVM VM { get; } = new FormulaEditorVM();

        public event Action OnFormulaChanged;

        private IEnumerable<ExpressionParserVariable> filterVariables = new ExpressionParserVariable[0];

        public FormulaEditor()
        {
            formulaUIEditor = new FormulaUIEditor(null);
            formulaUIEditor.OnFormulaChanged += onUIFormulaChanged;
            VM.FormulaUIEditorVM = formulaUIEditor.VM;

            VM.UsePossibleFilterVariableCommand = new ActionCommand<string>(p => addStringToVMExpression(p));

            // Only writes through the FilterExpression setter reach this handler; the other paths
            // here use SetPropertySilent, so they do not flip the editor into custom mode.
            VM.CallOnChanged(nameof(VM.FilterExpression), () => {
                isCustomFormula = true;
                formulaUIEditor.ClearLastConfig();
                useNewFilterExpression();
                updateShowUIEditor();
            });

            VM.ToggleCustomOrUIFormulaCommand = new ActionCommand(() => { VM.ShowUIEditor = !VM.ShowUIEditor; });
        }

        public FormulaBaseConfig CurrentFormula
        {
            get {
                // In UI mode the config comes from the UI editor; otherwise the current text is
                // wrapped as a custom config.
                if (!isCustomFormula)
                    return formulaUIEditor.GetConfig();

                return new FormulaCustomConfig(VM.FilterExpression);
            }

            set {
                if (value is FormulaCustomConfig customConfig)
                {
                    // A blank custom expression counts as non-custom, so "" shows the UI editor
                    // while "HQI > 80" shows the text editor.
                    isCustomFormula = !string.IsNullOrWhiteSpace(customConfig.FilterExpression);
                    formulaUIEditor.ClearLastConfig();
                }
                else if(value is FormulaUIParamsConfig uiConfig)
                {
                    isCustomFormula = false;
                    formulaUIEditor.SetByConfig(uiConfig);
                }
                else
                {
                    throw new Exception("Not Implemented");
                }

                // Written silently so the FilterExpression change handler does not run and reset
                // isCustomFormula to true.
                VM.SetPropertySilent(nameof(VM.FilterExpression), FormulaStringCreator.ConfigToFormulaString(value));
                useNewFilterExpression();
                updateShowUIEditor();
            }
        }

        public void SetFilterVariables(IEnumerable<ExpressionParserVariable> aFilterVariables)
        {
            filterVariables = aFilterVariables;
            ExpressionParser.FilterVariables = filterVariables;
            updatePossibleFilterVariablesInVM();
            updateFilterErrorInVM();

            // UI editor parameters are rebuilt from the variables, each carrying its name, display
            // name and mapped value type.
            var uiFormulaParams = createUIEditorParams(aFilterVariables);
            formulaUIEditor.SetParams(uiFormulaParams);

            updateShowUIEditor();
        }

        private void updateShowUIEditor()
        {
            VM.ShowUIEditor = !isCustomFormula;
        }

        private static FormulaParameter[] createUIEditorParams(IEnumerable<ExpressionParserVariable> aFilterVariables)
        {
            return aFilterVariables.Select(x => new FormulaParameter( x.Name.String, x.DisplayName, mapper.Map(x.ValueType))).ToArray();
        }

        private void addStringToVMExpression(string aString)
        {
            // Goes through the normal setter, so inserting a variable name counts as typing and
            // switches to custom mode.
            VM.FilterExpression += aString;
        }

        private void useNewFilterExpression()
        {
            ExpressionParser.FilterExpression = VM.FilterExpression;
            updateFilterErrorInVM();
            OnFormulaChanged?.Invoke();
        }

        private void updateFilterErrorInVM()
        {
            VM.FilterErrorText = ExpressionParser.ParserAndError.ErrorString;
        }

        private void updatePossibleFilterVariablesInVM()
        {
            VM.PossibleFilterVariables = filterVariables.Select(x => x.Name.String).ToList();
        }

        private void onUIFormulaChanged()
        {
            // An empty UI formula leaves the flag unchanged, so clearing all UI parameters does
            // not override an existing custom formula.
            if (VM.FormulaUIEditorVM?.UsedParametersVM.Parameters.Any() == true)
            {
                isCustomFormula = false;
            }

            VM.SetPropertySilent(nameof(VM.FilterExpression), formulaUIEditor.Formula);
            useNewFilterExpression();
            updateShowUIEditor();
        }

        /// <summary>
        /// Pairs the parameter kinds with string, bool and double, the only types covered for UI
        /// editor parameters.
        /// </summary>
        private static readonly TypeMapper<ParameterType, Type> mapper = new TypeMapper<ParameterType, Type>(
            new TypeMapper<ParameterType, Type>.Mapping(ParameterType.String, typeof(string)),
            new TypeMapper<ParameterType, Type>.Mapping(ParameterType.Bool, typeof(bool)),
            new TypeMapper<ParameterType, Type>.Mapping(ParameterType.Double, typeof(double))
        );

    }
}
