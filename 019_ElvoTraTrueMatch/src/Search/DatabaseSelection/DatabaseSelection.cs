/*
 * Coordinates three search-set editors (main, 2nd component, 3rd component) with a shared
 * DatabaseSelectionConfiguration and a list of user-defined search sets. The constructor builds
 * the editors, wraps their VMs in one DatabaseSelectionVM, and then loads the saved state into the
 * editors. After that, any selection change in an editor, and every add or delete of a
 * user-defined set, rewrites the whole configuration. Adding asks for a name and offers to
 * overwrite a set whose name matches. Deleting asks for confirmation and then refreshes every
 * editor. The editor list order fixes which configuration slot each editor reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    public class DatabaseSelection
    {
        /// <summary>
        /// Always holds exactly three editors. createVM and loadSearchSetsFromConfig both index
        /// them as 0, 1, 2.
        /// </summary>
        readonly List<SearchSetEditor> editors;
        /// <summary>
        /// Shared configuration object. saveSearchSetsToConfig overwrites its slots and its
        /// user-defined list in place.
        /// </summary>
        readonly DatabaseSelectionConfiguration configuration;
        /// <summary>
        /// Kept sorted by Caption after every load and add, and this is the list handed to each
        /// editor.
        /// </summary>
        List<SearchSetUserDefined> userDefinedSearchSets = new List<SearchSetUserDefined>();

        /// <summary>
        /// The order matters: createVM indexes the editors, and loading needs both the editors and
        /// their commands and handlers in place.
        /// </summary>
        public DatabaseSelection(ElvoTra.TrueMatch.Search.DatabaseSelection.DatabaseSelectionConfiguration aConfiguration)
        {
            configuration = aConfiguration;
            editors = createEditors();
            VM = createVM(editors);
            loadSearchSetsFromConfig();
        }

        public DatabaseSelectionVM VM { get; }

        public IList<SearchSetEditor> Editors { get { return editors.AsReadOnly(); } }

        public void ShowModal()
        {
            var databaseSelectionView = new ElvoTra.TrueMatch.Search.DatabaseSelection.DatabaseSelectionView { DataContext = VM };
            ElvoTra.Base.DialogHelper.ShowDialog(databaseSelectionView, "Select Databases for Search");
        }

        public IEnumerable<SearchSet> GetSearchSets()
        {
            // Returns a snapshot in editor order: main, second, third.
            return editors.Select(x => x.SelectedSearchSet).ToList();
        }

        public int GetNumberOfDatabasesUsedForSearchInMainSearchSet()
        {
            // Index 0 is the main editor's VM. For example, four databases of which two have
            // UseForSearch set gives 2.
            return VM.SearchSetEditorVMs[0].Databases.Count(d => d.UseForSearch);
        }

        private List<SearchSetEditor> createEditors()
        {
            // The position in this list is the slot index used with the configuration, so
            // reordering these entries would swap which saved set each editor loads.
            var newEditors = new List<SearchSetEditor>
            {
                new SearchSetEditor("Main Search Set", "Used for simple 1-Component-Search and for Demix-Search",true),
                new SearchSetEditor("2nd Component", "Used as 2nd component in 2/3-Component-Search",true),
                new SearchSetEditor("3rd Component", "Used as 3rd component in 3-Component-Search",true)
            };

            newEditors.ForEach(x => initEditorVM(x));
            return newEditors;
        }

        private static DatabaseSelectionVM createVM(List<SearchSetEditor> editors)
        {
            // Starts with the main editor selected.
            return new DatabaseSelectionVM(editors[0].VM, editors[1].VM, editors[2].VM)
            {
                SelectedSearchSetEditorVM = editors[0].VM
            };
        }

        public void UpdateDatabases(IEnumerable<DatabaseInstance> aDatabases)
        {
            editors.ForEach(x => x.UpdateDatabases(aDatabases));
        }
        
        private void loadSearchSetsFromConfig()
        {
            // Rebuilds the live user-defined sets from their saved form and sorts them before any
            // editor receives them.
            userDefinedSearchSets = configuration.UserDefinedSearchSets.Select(x => ConfigHelper.UserDefinedSearchSetConfigToSearchSet(x)).ToList();
            sortUserDefinedSearchSetsByName();
            
            var configListFromConfig = configuration.GetAllSelectedConfigs();
          
            // Pairs slot i with editor i. This relies on GetAllSelectedConfigs and editors both
            // having three items.
            for(int i=0;i<configListFromConfig.Count;i++)
            {
                var config = configListFromConfig[i];
                var editor = editors[i];
                editor.UpdateByConfig(userDefinedSearchSets, (SearchSetConfigurationBase)config);
            }
        }

        private void sortUserDefinedSearchSetsByName()
        {
            userDefinedSearchSets = userDefinedSearchSets.OrderBy(x => x.Caption).ToList();
        }

        private void initEditorVM(SearchSetEditor aEditor)
        {
            // Adding is enabled only while the editor shows a current selection, and deleting only
            // while it shows a user-defined set.
            aEditor.VM.AddUserDefinedSearchSetCommand = new ActionCommand(() => addUserDefinedSearchSetAskUser(aEditor), () => aEditor.SelectedSearchSet is SearchSetCurrentSelection);
            aEditor.VM.DeleteSearchSetCommand = new ActionCommand(() => deleteSearchSetAskUser(aEditor), () => aEditor.SelectedSearchSet is SearchSetUserDefined);
            // Every selection change saves the full configuration.
            aEditor.OnSelectionChanged += () =>  saveSearchSetsToConfig();
        }

        private void saveSearchSetsToConfig()
        {
            // Rewrites all three slots, not just the one that changed. An unrecognised search-set
            // type throws here before the user-defined list is written.
            for (int i=0; i<editors.Count;i++)
            {
                var searchSetConfig = ConfigHelper.SearchSetToConfig(editors[i].SelectedSearchSet);
                configuration.SetConfigByIndex(searchSetConfig, i);
            }
         
            configuration.UserDefinedSearchSets = userDefinedSearchSets.Select(x => ConfigHelper.UserDefinedSearchSetToConfig(x)).ToList();
        }
                
        private void addUserDefinedSearchSetAskUser(SearchSetEditor aEditorForAdd)
        {
            var newCaption = ElvoTra.Base.GetUserOptions.GetStringFromUserReaskIfEmpty("Please enter a Search Set Name:", "Search Set Name", "My Search Set");
            // A null caption means the user cancelled the prompt.
            if (newCaption == null) { return; }
            AddUserDefinedSearchSet(aEditorForAdd, newCaption);
        }

        public void AddUserDefinedSearchSet(SearchSetEditor aEditorForAdd, string aCaption)
        {
            // Names are compared trimmed and ignoring case, so " Mine " matches "mine". The new
            // set keeps aCaption untrimmed.
            var existingSearchSetOrNull = userDefinedSearchSets.FirstOrNull(x => x.Caption.Trim().EqualsIgnoreCase(aCaption.Trim()));
            if (removeExistingUserCancels(aEditorForAdd, existingSearchSetOrNull)) { return; }
            var userDefined = createUserDefinedSearchSet(aEditorForAdd.SelectedSearchSet, aCaption);
            userDefinedSearchSets.Add(userDefined);
            sortUserDefinedSearchSetsByName();
            updateEditorsWithNewUserDefined(aEditorForAdd, userDefined, existingSearchSetOrNull);
            saveSearchSetsToConfig();
        }

        /// <summary>
        /// Returns true when the user declines to overwrite. In that case the user is prompted
        /// again for a name, and that new prompt runs the whole add itself before this method
        /// returns. The existing set is removed only after the user confirms.
        /// </summary>
        private bool removeExistingUserCancels(SearchSetEditor aEditorForAdd, SearchSetUserDefined aExistingSearchSetOrNull)
        {
            if (aExistingSearchSetOrNull != null)
            {
                if (DialogHelper.ShowOKCancel("Search Set already exists. Overwrite ?", "ElvoTra Question", ElvoTra.Base.ElvoTraDialogIcon.Warning).IsNoOrCancel())
                {
                    addUserDefinedSearchSetAskUser(aEditorForAdd);
                    return true;
                }
                userDefinedSearchSets.Remove(aExistingSearchSetOrNull);
            }
            return false;
        }

        /// <summary>
        /// Entries are cloned so that the new set does not share entry objects with the editor's
        /// current set. If the source is not a SearchSetChangerBase, the new set has no databases.
        /// </summary>
        private static SearchSetUserDefined createUserDefinedSearchSet(SearchSet aSearchSet, string aCaption)
        {
            var searchSetUserDefined = new SearchSetUserDefined(aCaption);
            if (aSearchSet is SearchSetChangerBase searchSetChanger)
            {
                searchSetUserDefined.UsedDatabaseList.AddRange(searchSetChanger.UsedDatabaseList.Select(x => x.Clone()).ToList());
            }
            return searchSetUserDefined;
        }

        /// <summary>
        /// Every editor gets the refreshed list. The adding editor, and any editor that had the
        /// overwritten set selected, switch to the new set.
        /// </summary>
        private void updateEditorsWithNewUserDefined(SearchSetEditor aEditorForAdd, SearchSetUserDefined aNewUserDefined, SearchSet aOverwrittenUserDefinedOrNull)
        {
            foreach (var editor in editors)
            {
                editor.UpdateUserDefinedSearchSets(userDefinedSearchSets);
                if(editor == aEditorForAdd ||editor.SelectedSearchSet == aOverwrittenUserDefinedOrNull)
                {
                    editor.SetSelectedSearchSet(aNewUserDefined);
                }
            }
        }
        
        private void deleteSearchSetAskUser(SearchSetEditor aEditorForDelete)
        {
            if(DialogHelper.ShowOKCancel($"Really delete the user defined search set \"{aEditorForDelete.SelectedSearchSet.Caption}\" ?", "ElvoTra Question", ElvoTra.Base.ElvoTraDialogIcon.Warning).IsNoOrCancel())
            {
                return;
            }
            DeleteSearchSet(aEditorForDelete);
        }

        /// <summary>
        /// Throws unless the selected set is user defined. Single also throws unless exactly one
        /// list item matches it.
        /// </summary>
        public void DeleteSearchSet(SearchSetEditor aEditorForDelete)
        {
            throwIfSelectedIsNotUserDefined(aEditorForDelete);
            var makeUp = userDefinedSearchSets.Single(x => x == aEditorForDelete.SelectedSearchSet);
            userDefinedSearchSets.Remove(makeUp);
            foreach (var editor in editors)
            {
                editor.UpdateUserDefinedSearchSets(userDefinedSearchSets);
            }
            saveSearchSetsToConfig();
        }

        private static void throwIfSelectedIsNotUserDefined(SearchSetEditor aEditorForDelete)
        {
            if (!(aEditorForDelete.SelectedSearchSet is SearchSetUserDefined)) { throw new Exception("Selected is not user defined"); }
        }
    }
}
