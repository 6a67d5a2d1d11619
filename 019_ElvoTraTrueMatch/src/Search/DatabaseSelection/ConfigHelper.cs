/*
 * Converts between the live search-set objects and their saved configuration forms, in both
 * directions. DatabaseSelection uses these helpers to load the three selected search sets and the
 * user-defined sets when it starts, and to write them back after each change. The slot index 0, 1
 * or 2 means the same slot in GetAllSelectedConfigs and SetConfigByIndex. Each database entry is
 * copied field by field, with its lists rebuilt, so the saved data and the live objects never
 * share list instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    public static class ConfigHelper
    {
        /// <summary>
        /// Returns a new list of the three slots in the fixed order main, second, third, so index i
        /// lines up with editor i in DatabaseSelection. Changing the returned list does not change
        /// the configuration, but its elements are the same configuration objects.
        /// </summary>
        public static List<SearchSetConfigurationBase> GetAllSelectedConfigs(this ElvoTra.TrueMatch.Search.DatabaseSelection.DatabaseSelectionConfiguration databaseManagerConfiguration)
        {
            return new List<SearchSetConfigurationBase>()
            {
                databaseManagerConfiguration.SelectedSearchSetMain,
                databaseManagerConfiguration.SelectedSearchSetSecond,
                databaseManagerConfiguration.SelectedSearchSetThird
            };
        }

        /// <summary>
        /// Writes aConfig into the slot for aIndex, which must be 0, 1 or 2. Any other value, such
        /// as 3 or -1, throws.
        /// </summary>
        public static void SetConfigByIndex(this ElvoTra.TrueMatch.Search.DatabaseSelection.DatabaseSelectionConfiguration databaseManagerConfiguration, ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetConfigurationBase aConfig, int aIndex)
        {
            if (aIndex == 0) { databaseManagerConfiguration.SelectedSearchSetMain = aConfig; return; }
            if (aIndex == 1) { databaseManagerConfiguration.SelectedSearchSetSecond = aConfig; return; }
            if (aIndex == 2) { databaseManagerConfiguration.SelectedSearchSetThird = aConfig; return; }
            throw new Exception("Wrong Index");
        }
        
        /// <summary>
        /// ToList gives the saved entry its own copies of the three lists, so later edits to the
        /// live selection do not leak into the configuration.
        /// </summary>
        internal static ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetDatabaseEntryConfig DatabaseSelectionToConfiguration(ElvoTra.TrueMatch.DatabaseIDAndCategoriesAndIncludeExcludes x)
        {
            return new SearchSetDatabaseEntryConfig
            {
                DatabaseID = x.DatabaseID,
                UseForSearch = x.UseForSearch,
                UsedCategoryList = x.UsedCategoryList.ToList(),
                IncludeNames = x.IncludeNames.ToList(),
                ExcludeNames = x.ExcludeNames.ToList()
            };
        }
        
        /// <summary>
        /// The ID goes through the constructor and the lists are appended to the new object's own
        /// lists rather than assigned, so the result never holds the configuration's list
        /// instances.
        /// </summary>
        internal static ElvoTra.TrueMatch.DatabaseIDAndCategoriesAndIncludeExcludes ConfigurationToDatabaseSelection(ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetDatabaseEntryConfig x)
        {
            var newDatabaseSelection = new DatabaseIDAndCategoriesAndIncludeExcludes(x.DatabaseID)
            {
                UseForSearch = x.UseForSearch
            };
            newDatabaseSelection.UsedCategoryList.AddRange(x.UsedCategoryList);
            newDatabaseSelection.IncludeNames.AddRange(x.IncludeNames);
            newDatabaseSelection.ExcludeNames.AddRange(x.ExcludeNames);
            return newDatabaseSelection;
        }

        /// <summary>
        /// Chooses the configuration type from the runtime type of the set. An "all" set becomes an
        /// empty SearchSetConfigurationAll because it stores no databases. Any other unhandled type
        /// throws, and that aborts the save in DatabaseSelection.
        /// </summary>
        public static ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetConfigurationBase SearchSetToConfig(ElvoTra.TrueMatch.SearchSet searchSet)
        {
            if (searchSet is ElvoTra.TrueMatch.SearchSetAll) { return new ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetConfigurationAll() ; }

            if (searchSet is ElvoTra.TrueMatch.SearchSetCurrentSelection searchSetSelection) { return searchSetCurrentSelectionToConfig(searchSetSelection); }
            if (searchSet is ElvoTra.TrueMatch.SearchSetUserDefined searchSetUserDefined) { return UserDefinedSearchSetToConfig(searchSetUserDefined); }
            throw new Exception("Unknown Search Set Type");
        }

        /// <summary>
        /// Entries whose IsEmpty() returns true are dropped, so they do not come back when the
        /// configuration is loaded again.
        /// </summary>
        private static ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetConfigurationBase searchSetCurrentSelectionToConfig(ElvoTra.TrueMatch.SearchSetCurrentSelection aSearchSetSelection)
        {
            return new SearchSetConfigurationCurrentSelection
            {
                SearchSetDatabaseConfigs = aSearchSetSelection.UsedDatabaseList.Where(x => !x.IsEmpty()).Select(x => DatabaseSelectionToConfiguration(x)).ToList(),
            };
        }

        /// <summary>
        /// Empty entries are filtered out here as well. Caption is copied unchanged, which keeps
        /// the exact text typed by the user.
        /// </summary>
        public static ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetConfigurationUserDefined UserDefinedSearchSetToConfig(ElvoTra.TrueMatch.SearchSetUserDefined aSearchSetUserDefined)
        {
            return new SearchSetConfigurationUserDefined
            {
                Caption = aSearchSetUserDefined.Caption,
                SearchSetDatabaseConfigs = aSearchSetUserDefined.UsedDatabaseList.Where(x => !x.IsEmpty()).Select( x => DatabaseSelectionToConfiguration(x)).ToList()
            };
        }

        /// <summary>
        /// Inverse of UserDefinedSearchSetToConfig, except that no entries are filtered: every
        /// saved entry becomes a database selection in the new set.
        /// </summary>
        public static ElvoTra.TrueMatch.SearchSetUserDefined UserDefinedSearchSetConfigToSearchSet(ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetConfigurationUserDefined aSearchSetConfigUserDefined)
        {
            var newSearchSetUserDefined = new SearchSetUserDefined(aSearchSetConfigUserDefined.Caption);
            var databaseList = aSearchSetConfigUserDefined.SearchSetDatabaseConfigs.Select(x => ConfigurationToDatabaseSelection(x));
            newSearchSetUserDefined.UsedDatabaseList.AddRange(databaseList.ToList());
            return newSearchSetUserDefined;
        }
    }
}
