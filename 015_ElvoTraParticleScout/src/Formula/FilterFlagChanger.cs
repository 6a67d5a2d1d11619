/*
 * Runs one filter expression over the current particle list and passes the matches to a
 * FlagChanger. The matches are either flagged exclusively, added to the flagged set or removed
 * from it. One constructor takes a ready error-handling parser. The other stores a name, a config
 * and variables and builds the parser only when a command first runs. initVM wires the view
 * model's commands, whose enabled state comes from isExecutionPossible. SetParticleList must be
 * called before any flag command can execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Formula.UIEditor;
using ElvoTra.ParticleScout.ParticleManager;

namespace ElvoTra.ParticleScout.Formula
{
    public class FilterFlagChanger
    {
        private readonly string filterName;
        private readonly IEnumerable<ExpressionParserVariable> filterVariables;
        private readonly FlagChanger flagChanger;
        private ExpressionParserFilterWithErrorHandling expressionParser;
        private readonly FormulaBaseConfig formulaConfig = new FormulaCustomConfig("");

        public FilterFlagChangerVM VM { get; } = new FilterFlagChangerVM();

        private List<Particle> particles;

        public FilterFlagChanger(FlagChanger aFlagChanger, ExpressionParserFilterWithErrorHandling aExpressionParser)
        {
            flagChanger = aFlagChanger;
            expressionParser = aExpressionParser;
            // Requerying makes WPF re-evaluate the commands' CanExecute, so the buttons follow
            // parser error changes.
            expressionParser.OnParserAndErrorChanged += () => { System.Windows.Input.CommandManager.InvalidateRequerySuggested(); };
            initVM(expressionParser.Name, new FormulaCustomConfig(expressionParser.FilterExpression));
        }

        public FilterFlagChanger(FlagChanger aFlagChanger, string aFilterName, FormulaBaseConfig aFormulaConfig, IEnumerable<ExpressionParserVariable> aFilterVariables)
        {
            flagChanger = aFlagChanger;
            filterName = aFilterName;
            formulaConfig = aFormulaConfig;
            filterVariables = aFilterVariables;
            initVM(filterName, formulaConfig);
        }

        private void initVM(string aFilterName, FormulaBaseConfig aFormulaConfig)
        {
            VM.FilterName = aFilterName;
            VM.FilterExpression = FormulaStringCreator.ConfigToFormulaString(aFormulaConfig);

            // The three flag commands share isExecutionPossible as their CanExecute, while
            // UseAsFormulaCommand is always enabled.
            VM.FlagOnlyCommand = new ActionCommand(() => flagOnly(), () => isExecutionPossible());
            VM.AddToFlaggedCommand = new ActionCommand(() => addToFlagged(), () => isExecutionPossible());
            VM.RemoveFromFlaggedCommand = new ActionCommand(() => removeFromFlagged(), () => isExecutionPossible());
            VM.UseAsFormulaCommand = new ActionCommand(() => useAsFormula());
        }

        public event System.Action<FormulaBaseConfig> OnUseAsFormula;

        private void useAsFormula()
        {
            OnUseAsFormula?.Invoke(formulaConfig);
        }

        public void SetParticleList(List<Particle> aParticles)
        {
            particles = aParticles;
        }

        private bool isExecutionPossible()
        {
            // Needs particles, plus one of these: a parser not yet built (the lazy path), a
            // compiled filter, or a blank expression. A blank expression means "all particles".
            // For example, "HQI >" with a parse error disables the commands, while "" keeps them
            // enabled.
            return particles != null && (expressionParser == null || expressionParser.ParserAndError.ExpressionParserFilterOrNull != null || string.IsNullOrWhiteSpace(expressionParser.FilterExpression));
        }

        private void flagOnly()
        {
            var filtered = calculateResults();

            if (filtered == null)
                return;

            flagChanger.FlagOnly(filtered);
        }

        private void addToFlagged()
        {
            var filtered = calculateResults();

            if (filtered == null)
                return;

            flagChanger.AddFlags(filtered);
        }

        private void removeFromFlagged()
        {
            var filtered = calculateResults();

            if (filtered == null)
                return;

            flagChanger.RemoveFlags(filtered);
        }

        /// <summary>
        /// Returns null when a freshly built parser cannot filter, and the callers then skip
        /// flagging entirely.
        /// </summary>
        private List<Particle> calculateResults()
        {
            if (particles == null)
                throw new Exception("particles = null");

            // Lazy path: the parser is built once from the stored config and variables, then
            // requery refreshes button states now that real parse errors are known.
            if (expressionParser == null)
            {
                var filterString = FormulaStringCreator.ConfigToFormulaString(formulaConfig);
                expressionParser = new ExpressionParserFilterWithErrorHandling(filterName, filterString, filterVariables);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                if (!isExecutionPossible())
                    return null;
            }

            if (expressionParser.ParserAndError.ExpressionParserFilterOrNull != null)
            {
                return expressionParser.ParserAndError.ExpressionParserFilterOrNull.FilterAll(particles);
            }

            // A blank expression or no compiled filter yields a copy of every particle rather than
            // the caller's list itself.
            return particles.ToList();
        }
    }
}
