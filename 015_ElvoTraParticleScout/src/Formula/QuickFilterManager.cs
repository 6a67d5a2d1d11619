/*
 * Keeps a list of named quick filters in step with a shared QuickFilterConfiguration and with a
 * private FormulaEditor that edits the selected filter. Selecting a filter in the VM loads its
 * formula into that editor. Edits in the editor are written back into the selected QuickFilterVM,
 * and the whole list is then rewritten into configuration.Filters. Adding and deleting run through
 * VM commands and also raise OnQuickFilterListChanged. The configuration is the same object the
 * caller holds, so each save mutates that instance.
 */
using ElvoTra.Base;
using System.Collections.Generic;
using System.Linq;
using System;
using ElvoTra.Base.Basics.ExpressionParser;
using ElvoTra.ParticleScout.Formula.UIEditor;

namespace ElvoTra.ParticleScout.Formula
{
    /// <summary>
    /// Manages the quick filters used together with a <see cref="FormulaEditor"/>.
    /// </summary>
    public class QuickFilterManager
    {
        /// <summary>
        /// This editor is separate from any editor the caller owns, and it only shows the formula
        /// of the selected quick filter.
        /// </summary>
        private readonly FormulaEditor formulaEditor;
        /// <summary>
        /// Shared with the caller; saveQuickFilters replaces the contents of its Filters list in
        /// place.
        /// </summary>
        private readonly QuickFilterConfiguration configuration;

        /// <summary>
        /// Compatibility with WPF/MVVM.
        /// </summary>
        public QuickFilterManagerVM VM { get; } = new QuickFilterManagerVM();

        /// <summary>
        /// Create
        /// </summary>
        public QuickFilterManager(QuickFilterConfiguration aConfiguration)
        {
            configuration = aConfiguration;
            formulaEditor = new FormulaEditor();
            formulaEditor.OnFormulaChanged += onFormulaChanged;

            VM.FormulaEditorVM = formulaEditor.VM;
            VM.OnSelectedQuickFilterChanged += onVMSelectedQuickFilterChanged;
            VM.AddNewQuickFilterCommand = new ActionCommand(() => addNewQuickFilter());
            // The can-execute check keeps the command disabled while nothing is selected, so
            // deleteFromQuickFilters never receives null from this path.
            VM.DeleteFromQuickFiltersCommand = new ActionCommand(() => deleteFromQuickFilters(VM.SelectedQuickFilter), () => VM.SelectedQuickFilter != null);

            // Runs last, after the handlers are wired, so every loaded QuickFilterVM is subscribed
            // to quickFilter_OnFilterChanged.
            loadQuickFilters();
        }

        /// <summary>
        /// Event that is called whenever the quick filter list changed.
        /// </summary>
        public event Action OnQuickFilterListChanged;

        /// <summary>
        /// The filter edit if a new quick filter should be created.
        /// </summary>
        public FormulaBaseConfig NewFilterExpressionAndUIConfig { get; set; } = new FormulaCustomConfig("");

        /// <summary>
        /// Generates filter code completion and variables.
        /// </summary>
        public void SetFilterVariables(IEnumerable<ExpressionParserVariable> aFilterVariables)
        {
            formulaEditor.SetFilterVariables(aFilterVariables);
        }

        /// <summary>
        /// Allows users to get the quick filters.
        /// </summary>
        public List<QuickFilterVM> QuickFilters => VM.QuickFilters.ToList();

        private void onFormulaChanged()
        {
            // With nothing selected, editor changes have no filter to go into and are dropped.
            if (VM.SelectedQuickFilter == null)
                return;

            FormulaBaseConfig formula = formulaEditor.CurrentFormula;
            // SetFormula also regenerates FilterExpression. If that string differs, the VM raises
            // OnFilterChanged, which notifies listeners and saves a second time.
            VM.SelectedQuickFilter.SetFormula(formula);
            saveQuickFilters();
        }

        private void onVMSelectedQuickFilterChanged()
        {
            // Clearing the selection, for example when the selected filter is deleted, loads an
            // empty custom formula instead of leaving the old one shown.
            formulaEditor.CurrentFormula = VM.SelectedQuickFilter?.FormulaConfig ?? new FormulaCustomConfig("");
        }

        private void loadQuickFilters()
        {
            // Unsubscribing before Clear keeps a repeated load from attaching the handler twice to
            // a VM that is still referenced elsewhere.
            VM.QuickFilters.ForEach(x => x.OnFilterChanged -= quickFilter_OnFilterChanged);
            // Clearing fires the VM's CollectionChanged handler, which resets SelectedQuickFilter
            // to null because it is no longer contained.
            VM.QuickFilters.Clear();
            configuration.Filters.ForEach(x =>
            {
                QuickFilterVM v = new QuickFilterVM(x.FilterName, x.Formula);
                v.OnFilterChanged += quickFilter_OnFilterChanged;
                VM.QuickFilters.Add(v);
            });
        }

        private void quickFilter_OnFilterChanged()
        {
            OnQuickFilterListChanged?.Invoke();
            saveQuickFilters();
        }

        private void saveQuickFilters()
        {
            // Filters is rebuilt from the VM list in its current order. The entries share the
            // FormulaConfig objects rather than holding copies.
            configuration.Filters.Clear();
            VM.QuickFilters.ForEach(x => configuration.Filters.Add(new QuickFilterConfigurationEntry(x.FilterName, x.FormulaConfig)));
        }

        private void addNewQuickFilter()
        {
            // The new filter starts from whatever NewFilterExpressionAndUIConfig the owner last
            // set, and it holds that object by reference.
            QuickFilterVM newQuickFilterVM = new QuickFilterVM("New Filter", NewFilterExpressionAndUIConfig);
            newQuickFilterVM.OnFilterChanged += quickFilter_OnFilterChanged;
            VM.QuickFilters.Add(newQuickFilterVM);
            // Selecting the new filter loads its formula into the editor through
            // onVMSelectedQuickFilterChanged.
            VM.SelectedQuickFilter = newQuickFilterVM;
            saveQuickFilters();
            OnQuickFilterListChanged?.Invoke();
        }

        private void deleteFromQuickFilters(QuickFilterVM aQuickFilterVM)
        {
            // On Cancel or No, the list and the configuration stay untouched.
            if (DialogHelper.ShowOKCancel("Really delete this filter?", "ElvoTra Question", ElvoTraDialogIcon.Question).IsNoOrCancel())
                return;

            // Detached first, so the removed VM can no longer trigger saves.
            aQuickFilterVM.OnFilterChanged -= quickFilter_OnFilterChanged;
            // If the removed filter was selected, the VM's collection handler clears the selection
            // and the editor falls back to an empty formula.
            VM.QuickFilters.Remove(aQuickFilterVM);
            saveQuickFilters();
            OnQuickFilterListChanged?.Invoke();
        }
    }
}
