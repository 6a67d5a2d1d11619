/*
 * Converts between database instances, their per-database VMs and search sets.
 * CreateSearchSetDatabaseVM builds one VM per database. SearchSetToVM copies a set's database,
 * category and include/exclude choices into those VMs, and VMToSearchSet copies the VMs back into
 * the current-selection set. VMs without a database ID are skipped in both directions, so they
 * never enter a search set.
 */
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    public static class SearchSetEditorVMHelper
    {
        public static SearchSetDatabaseVM CreateSearchSetDatabaseVM(DatabaseInstance aDatabase)
        {
            // The nested initializer sets AvailableCategories on the VM's existing
            // CategorySelectionVM instead of replacing that object.
            return new SearchSetDatabaseVM(aDatabase.GetDatabaseIDIfLoadedOrNull())
            {
                Name = aDatabase.DatabaseName,
                LoadErrorString = aDatabase.VM.LoadErrorString,
                CategorySelectionVM = { AvailableCategories = createCategoryVMs(aDatabase.Categories) }
            };
        }

        private static List<DatabaseCategoryEntryVM> createCategoryVMs(IEnumerable<SampleCategoryWithCount> aCategories)
        {
            var result = new List<DatabaseCategoryEntryVM>();

            foreach (var sampleCategory in aCategories)
            {
                var entryVM = new DatabaseCategoryEntryVM(sampleCategory.ID, sampleCategory.Name, sampleCategory.Count);
                // Every category starts ticked; SearchSetToVM later overwrites these flags from
                // the selected set.
                entryVM.UseCategoryForSearch = true;
                result.Add(entryVM);
            }

            return result;
        }

        /// <summary>
        /// This methods takes a SearchSet we want to update and then it will update the whole UI
        /// </summary>
        public static void SearchSetToVM(SearchSet aSearchSet, IEnumerable<SearchSetDatabaseVM> aDatabaseVMs)
        {
            foreach (var vm in aDatabaseVMs)
            {
                if (vm.DatabaseIDOrNull != null)
                {
                    // UseForSearch
                    vm.SetUseForSearchSilent(aSearchSet.ContainsDatabase(vm.DatabaseIDOrNull.Value));

                    // CategorySelections
                    vm.CategorySelectionVM.AvailableCategories.ForEach(x => 
                    {
                        var usedCategory = aSearchSet.ContainsCategory(vm.DatabaseIDOrNull.Value, x.ID);
                        x.SetUseCategoryForSearchSilent(usedCategory);
                    });

                    vm.CategorySelectionVM.UpdateSelectionText();
                    
                    // IncludeAndExcludes
                    var include = new List<string>();
                    var exclude = new List<string>();
                    // Only sets deriving from SearchSetChangerBase carry include and exclude
                    // names. For any other set, or for a database missing from the changer's list,
                    // both lists stay empty, which clears earlier tokens.
                    if (aSearchSet is SearchSetChangerBase changer)
                    {
                        var changerIncludeExclude = changer.UsedDatabaseList.FirstOrNull(x => x.DatabaseID == vm.DatabaseIDOrNull.Value);

                        if (changerIncludeExclude != null)
                        {
                            include = changerIncludeExclude.IncludeNames;
                            exclude = changerIncludeExclude.ExcludeNames;
                        }
                    }

                    vm.SetIncludeTokensSilent(include);
                    vm.SetExcludeTokensSilent(exclude);

                    vm.ShowOrHideInExclude(); // Check if anything was added to the ComboBox (possible that the selected Search Set changed)
                }
            }
        }

        /// <summary>
        /// This methods takes the database VMs and passes their information back to the current selection search set
        /// </summary>
        public static void VMToSearchSet(IEnumerable<SearchSetDatabaseVM> aDatabases, SearchSetCurrentSelection aSelectedSearchSet)
        {
            // The list is rebuilt from scratch, so databases not in aDatabases drop out of the
            // set.
            aSelectedSearchSet.UsedDatabaseList.Clear();

            foreach (var vm in aDatabases)
            {
                if (vm.DatabaseIDOrNull != null)
                {
                    // An entry is added for each VM with an ID, ticked or not, and the
                    // UseForSearch flag records which it is. Example: three VMs, one of them
                    // without an ID, give two entries.
                    var searchEntry = new DatabaseIDAndCategoriesAndIncludeExcludes(vm.DatabaseIDOrNull.Value);
                    searchEntry.UseForSearch = vm.UseForSearch;
                    // Only ticked categories are stored, and they are stored by ID.
                    var usedCategories = vm.CategorySelectionVM.AvailableCategories.Where(x => x.UseCategoryForSearch).ToList();
                    searchEntry.UsedCategoryList.AddRange(usedCategories.Select(x => x.ID).ToList());
                    searchEntry.IncludeNames.AddRange(vm.IncludeTokens);
                    searchEntry.ExcludeNames.AddRange(vm.ExcludeTokens);
                    aSelectedSearchSet.UsedDatabaseList.Add(searchEntry);
                }
            }
        }
    }
}
