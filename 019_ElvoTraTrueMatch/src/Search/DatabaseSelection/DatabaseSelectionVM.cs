/*
 * View-model for the database-selection dialog. It holds the three search-set editor VMs, which
 * are fixed at construction, and tracks which of them is selected, raising a change notification
 * only when that choice actually changes. The dummy subclass builds the same shape from dummy
 * editor VMs.
 */
using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch.Search.DatabaseSelection
{
    public class DatabaseSelectionVM : VMBase
    {
        SearchSetEditorVM selectedSearchSetEditorVM;

        public DatabaseSelectionVM(ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetEditorVM aSet1, ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetEditorVM aSet2, ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetEditorVM aSet3)
        {
            EditorMain = aSet1;
            EditorSecond = aSet2;
            EditorThird = aSet3;
        }

        /// <summary>
        /// Builds a new list on each read, always in the order main, second, third.
        /// DatabaseSelection relies on index 0 being the main editor.
        /// </summary>
        public List<ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetEditorVM> SearchSetEditorVMs
        {
            get
            {
                return new List<ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetEditorVM>
                {
                    EditorMain,
                    EditorSecond,
                    EditorThird
                };
            }
        }

        public ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetEditorVM SelectedSearchSetEditorVM
        {
            get { return selectedSearchSetEditorVM; }
            set
            {
                // Setting the same editor again raises no notification.
                if (selectedSearchSetEditorVM != value)
                {
                    selectedSearchSetEditorVM = value;
                    PropChanged("SelectedSearchSetEditorVM");
                }
            }
        }

        public ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetEditorVM EditorMain { get; }
        public ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetEditorVM EditorSecond { get; }
        public ElvoTra.TrueMatch.Search.DatabaseSelection.SearchSetEditorVM EditorThird { get; }
    }

    public class DummyDatabaseSelectionVM : DatabaseSelectionVM
    {
        /// <summary>
        /// The first dummy editor is given true and the other two false.
        /// </summary>
        public DummyDatabaseSelectionVM() : base(new DummySearchSetEditorVM(true), new DummySearchSetEditorVM(false), new DummySearchSetEditorVM(false))
        {
        }
    }
}
