using System;
using System.Windows;
using System.Collections.Generic;
using ElvoTra.Base;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Formula;

namespace ElvoTra.ParticleScout.ParticleManager
{
	/// <summary>
	/// Builds the particle filter feature from three parts and exposes their view models on one
	/// combined VM. The three parts are a formula editor with its manager, a list of filter flag
	/// changers and one single flag changer. All three share the FlagChanger passed in. The list
	/// and the editor share the editor's formula manager. Choosing a formula in the list loads it
	/// into the editor, and editor changes are passed on as OnFilterExpressionChanged.
	/// SetParticleList pushes the particles and the filter variables built from them to all three
	/// parts, so filtering only gets variables once it has been called.
	/// </summary>
	public class ParticleFilterCombined
	{
		#region Private Fields

        private readonly FlagChanger flagChanger;
        private readonly FormulaEditorWithManager formulaEditorWithManager;
        private readonly FilterFlagChangerList filterFlagChangerList;
        private readonly FilterFlagChanger singleFilterFlagChangerEntry;

        private List<Particle> particles;
        private IEnumerable<ExpressionParserVariable> filterVariables;

		#endregion Private Fields

        public ParticleFilterCombinedVM VM { get; } = new ParticleFilterCombinedVM();

        public ParticleFilterCombined(QuickFilterConfiguration aQuickFilterConfig, FlagChanger aFlagChanger)
        {
            flagChanger = aFlagChanger;

            formulaEditorWithManager = new FormulaEditorWithManager(aQuickFilterConfig);
            VM.FormulaEditorWithManagerVM = formulaEditorWithManager.VM;
            // Raises this class's event on every formula change, so listeners never need a
            // reference to the inner editor.
            formulaEditorWithManager.FormulaEditor.OnFormulaChanged += () => OnFilterExpressionChanged?.Invoke();

            filterFlagChangerList = new FilterFlagChangerList(formulaEditorWithManager.Manager, flagChanger);
            // When a list entry asks to use its formula, that formula becomes the editor's current
            // formula.
            filterFlagChangerList.OnUseFormula += filterFlagChangerManager_OnUseFormula;
            VM.FilterFlagChangerListVM = filterFlagChangerList.VM;

            // The single entry gets the editor's own expression parser, so it works with whatever
            // formula is currently in the editor.
            singleFilterFlagChangerEntry = new FilterFlagChanger(flagChanger, formulaEditorWithManager.FormulaEditor.ExpressionParser);
            VM.SingleFlagChangerVM = singleFilterFlagChangerEntry.VM;
        }

        /// <summary>
        /// The filter from the editor's latest parse result, or null as the OrNull name marks.
        /// </summary>
        public ExpressionParserFilter CurrentParserOrNull => formulaEditorWithManager.FormulaEditor.ExpressionParser.ParserAndError.ExpressionParserFilterOrNull;

        public event Action OnFilterExpressionChanged;

		#region Public Methods

        /// <summary>
        /// if aParticles is not null, aParticles needs to contain at lease one particle with properties
        /// </summary>
        public void SetParticleList(List<Particle> aParticles)
        {
            particles = aParticles;
            // Variables come only from the first particle, which is why the list must hold at
            // least one particle with properties. With a null list, null is passed on.
            filterVariables = FilterVariableCreator.Create(aParticles.FirstOrNull());

            filterFlagChangerList?.SetParticleListAndFilterVariables(particles, filterVariables);
            singleFilterFlagChangerEntry?.SetParticleList(particles);
            formulaEditorWithManager.SetFilterVariables(filterVariables);
        }

        private void filterFlagChangerManager_OnUseFormula(FormulaBaseConfig aFilterExpressionAndUIConfig)
        {
            formulaEditorWithManager.FormulaEditor.CurrentFormula = aFilterExpressionAndUIConfig;
        }

        internal void Deinitialize()
        {
            // Only closes the user filter dialog flag. Other parts are not detached.
            VM.ParticleFilterUserDialogOpen = false;
        }

		#endregion Public Methods
	}
}
