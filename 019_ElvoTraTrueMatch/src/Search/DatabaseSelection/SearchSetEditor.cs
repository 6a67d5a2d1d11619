/*
 * Keeps a list of search sets in step with a SearchSetEditorVM and its per-database VMs: a
 * current-selection set, an all-databases set, then the user-defined sets. When a set is picked in
 * the VM, vm_OnSelectedSearchSetChanged maps it back to its model, and
 * SearchSetEditorVMHelper.SearchSetToVM pushes the set's contents into the database VMs. An edit
 * to a database's use flag or to its categories goes the other way: VMToSearchSet rewrites the
 * current-selection set, which then becomes the selection. A pick can only be resolved after
 * UpdateUserDefinedSearchSets has run, because allSearchSets stays empty until then. Only the two
 * VM-driven handlers raise OnSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    public class SearchSetEditor
    {
        /// <summary>
        /// Holds the selectable sets in display order: current selection first, All second, then
        /// the user-defined sets. The order also decides which set wins a caption match.
        /// </summary>
        private readonly List<SearchSet> allSearchSets = new List<SearchSet>();
        private readonly SearchSet searchSetAll = new SearchSetAll();
        /// <summary>
        /// This is the one set that user edits are written into. getSearchSetForConfig and
        /// vm_OnUseForSearchChanged both rewrite its database list in place, so this instance is
        /// kept.
        /// </summary>
        private readonly SearchSetCurrentSelection searchSetCurrentSelection = new SearchSetCurrentSelection();

        public SearchSetEditor(string aCaption, string aDescriptionText, bool aShowSTJapanCategoriesInsteadOfButton = false)
        {
            VM = new SearchSetEditorVM(aCaption, aDescriptionText, aShowSTJapanCategoriesInsteadOfButton);

            // The lambda reads VM.Databases when the command runs, so it acts on whichever list
            // UpdateDatabases installed last.
            VM.ToggleAllCommand = new ActionCommand(() => toggleAllUseForSearch(VM.Databases));

            VM.OnSelectedSearchSetChanged += vm_OnSelectedSearchSetChanged;

            // Assigned directly rather than through SetSelectedSearchSet, so the VM's selection
            // stays null until a set list is published.
            SelectedSearchSet = searchSetCurrentSelection;
            VM.Databases = new List<SearchSetDatabaseVM>();
        }

        public SearchSetEditorVM VM { get; }

        public event Action OnSelectionChanged;

        public SearchSet SelectedSearchSet { get; private set; }

        /// <summary>
        /// Can be called when the Databases has been changed
        /// </summary>
        public void UpdateDatabases(IEnumerable<DatabaseInstance> aDatabases)
        {
            VM.Databases = aDatabases.Select(x => SearchSetEditorVMHelper.CreateSearchSetDatabaseVM(x)).ToList();

            // A database's use flag and each of its category flags all route to the same handler,
            // so either kind of edit switches the selection to the current-selection set.
            VM.Databases.ForEach(x => { x.OnUseForSearchChanged += () => { vm_OnUseForSearchChanged(); }; x.CategorySelectionVM.OnAnyUseForSearchChanged += () => { vm_OnUseForSearchChanged(); }; });

            // The new VMs start from the helper's defaults, so the selected set is applied to them
            // again here.
            SearchSetEditorVMHelper.SearchSetToVM(SelectedSearchSet, VM.Databases);
        }

        public void UpdateUserDefinedSearchSets(List<SearchSetUserDefined> aUserDefinedSearchSets)
        {
            // Captured before the rebuild so that the same set can be found again by caption. It
            // is not null here, because the constructor sets it.
            var prevSelectedSearchSet = SelectedSearchSet;

            VM.SetSelectedSearchSetSilent(null); // Set it "null" due to forcewarning

            updateAllSearchSets(aUserDefinedSearchSets);

            VM.AvailableSearchSets = allSearchSets.Select(x => x.VM).ToList();

            // Example: if the previous set was captioned " Metals " and the new list holds
            // "metals", that new instance is reselected. If no caption matches, the
            // current-selection set is used.
            var selectedSearchSet = getSearchSetWithSameNameOrCurrentSelection(prevSelectedSearchSet.Caption);

            SetSelectedSearchSet(selectedSearchSet); // This will not fire any event
        }

        private SearchSet getSearchSetWithSameNameOrCurrentSelection(string aCaption)
        {
            // The built-in sets are searched too and come first, so a user-defined set with the
            // same caption as a built-in one is never picked here.
            var selectedSearchSet = allSearchSets.FirstOrNull(x => x.Caption.Trim().EqualsIgnoreCase(aCaption.Trim()));

            if (selectedSearchSet == null)
                selectedSearchSet = searchSetCurrentSelection;

            return selectedSearchSet;
        }

        private void updateAllSearchSets(List<SearchSetUserDefined> aUserDefinedSearchSets)
        {
            allSearchSets.Clear();
            allSearchSets.Add(searchSetCurrentSelection);
            allSearchSets.Add(searchSetAll);
            allSearchSets.AddRange(aUserDefinedSearchSets);
        }

        public void SetSelectedSearchSet(SearchSet aSelectedSearchSet)
        {
            SelectedSearchSet = aSelectedSearchSet;

            // The silent setter does not call back into vm_OnSelectedSearchSetChanged, and this
            // method raises no OnSelectionChanged.
            VM.SetSelectedSearchSetSilent(aSelectedSearchSet.VM);

            SearchSetEditorVMHelper.SearchSetToVM(SelectedSearchSet, VM.Databases);
        }

        private static void toggleAllUseForSearch(IEnumerable<SearchSetDatabaseVM> aDatabaseVMs)
        {
            // Example: with 2 of 7 databases ticked, all 7 are unticked; with none ticked, all 7
            // are ticked. An empty list is left as it is.
            if (!aDatabaseVMs.Any(x => x.UseForSearch) )
                aDatabaseVMs.ForEach(x => x.UseForSearch = true);
            else
                aDatabaseVMs.ForEach(x => x.UseForSearch = false);
        }

        /// <summary>
        /// Updating the SearchSetEditor based on a BaseConfig, updating also all UserDefinedSearchSets
        /// </summary>
        public void UpdateByConfig(List<SearchSetUserDefined> aUserDefinedSearchSets, SearchSetConfigurationBase aConfig)
        {
            // Resolved first because this step can rewrite the current-selection set's databases.
            // UpdateUserDefinedSearchSets then reselects by caption, and the call after it
            // overrides that choice with the config's set.
            var searchSetForConfig = getSearchSetForConfig(aConfig, aUserDefinedSearchSets);

            UpdateUserDefinedSearchSets(aUserDefinedSearchSets);

            SetSelectedSearchSet(searchSetForConfig);
        }

        /// <summary>
        /// Returns the corresponding SearchSet to a SearchSetConfig, can also update the current selection search set
        /// </summary>
        private SearchSet getSearchSetForConfig(SearchSetConfigurationBase aConfig, List<SearchSetUserDefined> aUserDefinedSearchSets)
        {
            if (aConfig is SearchSetConfigurationAll)
                return searchSetAll;

            if (aConfig is SearchSetConfigurationCurrentSelection currentSelectionConfig)
            {
                // This replaces the list rather than merging into it, so the current-selection set
                // ends up holding exactly the databases in the config.
                var databaseImport = currentSelectionConfig.SearchSetDatabaseConfigs.Select(x => ConfigHelper.ConfigurationToDatabaseSelection(x)).ToList();
                searchSetCurrentSelection.UsedDatabaseList.Clear();
                searchSetCurrentSelection.UsedDatabaseList.AddRange(databaseImport);
                return searchSetCurrentSelection;
            }

            if (aConfig is SearchSetConfigurationUserDefined userDefined)
            {
                var searchSetNames = aUserDefinedSearchSets.Select(x => x.Caption).ToList();

                // Trimmed captions are compared ignoring case, so a config captioned "Polymers "
                // finds a set captioned "polymers".
                var name = searchSetNames.FirstOrNull(x => userDefined.Caption.Trim().EqualsIgnoreCase(x.Trim()));

                // If there is no name for it we just use the current selection search set
                if (name == null)
                    return searchSetCurrentSelection;

                // IndexOf compares exactly, so when captions repeat, the first such set is
                // returned.
                var index = searchSetNames.IndexOf(name);
                if (index != -1)
                {
                    return aUserDefinedSearchSets[index];
                }
                else
                {
                    return searchSetCurrentSelection;
                }
            }

            // Any other config type falls back to the current-selection set and leaves its
            // contents as they are.
            return searchSetCurrentSelection;
        }

        private void vm_OnSelectedSearchSetChanged()
        {
            // Sets are matched by VM reference. Single throws unless exactly one set owns the
            // selected VM, so this needs the list published by UpdateUserDefinedSearchSets.
            var selectedSearchSet = allSearchSets.Single(x => x.VM == VM.SelectedSearchSet);
            SetSelectedSearchSet(selectedSearchSet);

            OnSelectionChanged?.Invoke();
        }

        private void vm_OnUseForSearchChanged()
        {
            // So if the user clicked on it -> We should always update CurrentSelection
            SearchSetEditorVMHelper.VMToSearchSet(VM.Databases, searchSetCurrentSelection); // -> This will always get the current selection
            // Switched directly instead of through SetSelectedSearchSet, because the database VMs
            // already hold this state. Example: with All selected, unticking one database leaves
            // All untouched and selects the current-selection set with the edited ticks.
            SelectedSearchSet = searchSetCurrentSelection;
            VM.SetSelectedSearchSetSilent(SelectedSearchSet.VM);
            OnSelectionChanged?.Invoke();
        }
    }
}
