/*
 * Builds a SearchSetEditorVM filled with fixed sample data rather than real databases. It holds
 * seven database entries, three of them ticked for search, two of them carrying include and
 * exclude tokens, one showing a load error and one with a very long name, plus four categories.
 * Both constructors use the same caption and description and differ only in the main flag passed
 * to the base.
 */
using System;
using System.Collections.Generic;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    public class DummySearchSetEditorVM : SearchSetEditorVM
    {
        public DummySearchSetEditorVM() : base("Main Search Set", "Used for Simple Search", true)
        {
            init();
        }

        public DummySearchSetEditorVM(bool aIsMain = true) : base("Main Search Set", "Used for Simple Search", aIsMain)
        {
            init();
        }

        private void init()
        {
            // Every entry is created with a null ID, so the sync methods of
            // SearchSetEditorVMHelper skip all of them. The token lists are set through the silent
            // setters.
            var database1 = new SearchSetDatabaseVM(null) { Name = "Test", UseForSearch = true };
            database1.SetIncludeTokensSilent(new List<string>() { "MyInclude" });
            var database2 = new SearchSetDatabaseVM(null) { Name = "Test", UseForSearch = true };
            database2.SetIncludeTokensSilent(new List<string>() { "MyInclude", "Another Include", "And even a long name", "and nother include" });
            database2.SetExcludeTokensSilent(new List<string>() { "MyExclude", "Another Ex" });

            Databases = new List<SearchSetDatabaseVM>
                {
                    new SearchSetDatabaseVM(null) { Name = "ST Japan All 5.2" },
                    new SearchSetDatabaseVM(null) { Name = "ST Japan All 5.1", UseForSearch=true },
                    new SearchSetDatabaseVM(null) { Name = "ST Japan Psychoactive 5.2" },
                    new SearchSetDatabaseVM(null) { Name = "My selfmade database", LoadErrorString = "No Access to file" },
                    new SearchSetDatabaseVM(null) { Name = "something with a very long name but i dont know how long it will be" },
                    database1, 
                    database2
                };

            // The first two databases share one list instance, so changing a category flag in one
            // shows in the other. Only the first category starts ticked.
            var availableCategories = new List<DatabaseCategoryEntryVM> { new DatabaseCategoryEntryVM(Guid.Empty, "Some Category 1", 5) { UseCategoryForSearch = true }, new DatabaseCategoryEntryVM(Guid.Empty, "Some Category 2", 10), new DatabaseCategoryEntryVM(Guid.Empty, "Some Category 3", 20), new DatabaseCategoryEntryVM(Guid.Empty, "Some Category 4", 123239) };
            Databases[0].CategorySelectionVM.AvailableCategories = availableCategories;
            Databases[1].CategorySelectionVM.AvailableCategories = availableCategories;
        }

    }
}
