/*
 * View model for the database editor, holding bindable state that DatabaseEditor writes and the
 * view reads. Each property setter raises PropChanged only when the value really changes.
 * DatabaseEditor assigns the commands and child view models after construction. OnViewIsVisible
 * and OnSelectedDatabaseChanged carry view actions back to the editor. Only the SelectedDatabaseVM
 * setter raises the selection event; SetSelectedDatabaseVMSilent does not.
 */
using System;
using System.Collections.Generic;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class DatabaseEditorVM : VMBase
    {
        private List<DatabaseInstanceVM> databaseVMs = new List<DatabaseInstanceVM>();

        private DatabaseInstanceVM selectedDatabaseVM;
        private bool isModifiableDatabaseAndUserDataPresent;
        private bool isModifiableDatabase;
        private bool addOptionsPopupOpen;
        private bool isModifiableDatabaseAndUserAllowedToEdit;
        private string exportTest;

        public ActionCommand CopySpectrumToClipboardCommand { get; set; }
        public ActionCommand MergeDatabasesCommand { get; set; }

        /// <summary>
        /// Raised by SendViewIsVisible; DatabaseEditor uses it to read the databases on first
        /// display.
        /// </summary>
        public event Action OnViewIsVisible;

        public void SendViewIsVisible()
        {
            OnViewIsVisible?.Invoke();
        }

        public SampleListVM SampleListVM { get; set; }
        public SingleComparisonVM SingleComparisonVM { get; set; }
        public SamplePropertiesVM AddDeleteSamplePropertiesVM { get; set; }

        public List<DatabaseInstanceVM> DatabaseVMs
        {
            get { return databaseVMs; }
            set 
            { 
                // A reference comparison, so editing the existing list in place sends no
                // notification; a new list must be assigned.
                if (databaseVMs != value)
                {
                    databaseVMs = value;
                    PropChanged(nameof(DatabaseVMs));
                }
            }
        }

        public event Action OnSelectedDatabaseChanged;
        public DatabaseInstanceVM SelectedDatabaseVM
        {
            get { return selectedDatabaseVM; }
            set
            {
                if (selectedDatabaseVM != value)
                {
                    selectedDatabaseVM = value;
                    PropChanged(nameof(SelectedDatabaseVM));
                    // Raised after PropChanged, only for real changes made through this setter;
                    // DatabaseEditor reacts by selecting the matching database.
                    OnSelectedDatabaseChanged?.Invoke();
                }
            }
        }

        public bool IsModifiableDatabaseAndUserDataPresent
        {
            get { return isModifiableDatabaseAndUserDataPresent; }
            set 
            {
                if (isModifiableDatabaseAndUserDataPresent != value)
                {
                    isModifiableDatabaseAndUserDataPresent = value;
                    PropChanged(nameof(IsModifiableDatabaseAndUserDataPresent));
                }
            }
        }

        public bool IsModifiableDatabase
        {
            get { return isModifiableDatabase; }
            set 
            {
                if (isModifiableDatabase != value)
                {
                    isModifiableDatabase = value;
                    PropChanged(nameof(IsModifiableDatabase));
                }
            }
        }

        /// <summary>
        /// Bypasses the equality check and OnSelectedDatabaseChanged, so code can set the selection
        /// without the editor reacting to it as a user choice.
        /// </summary>
        internal void SetSelectedDatabaseVMSilent(DatabaseInstanceVM aDatabaseInstanceVM)
        {
            selectedDatabaseVM = aDatabaseInstanceVM;
            Changed(nameof(SelectedDatabaseVM));
        }

        public bool AddOptionsPopupOpen
        {
            get { return addOptionsPopupOpen; }
            set
            {
                if (addOptionsPopupOpen != value)
                {
                    addOptionsPopupOpen = value;
                    PropChanged(nameof(AddOptionsPopupOpen));
                }
            }
        }

        public ActionCommand ShowAddOptionsCommand { get; set; }
        /// <summary>
        /// A placeholder built from a fresh default configuration; the DatabaseEditor constructor
        /// replaces it with one built from the real default options.
        /// </summary>
        public DatabaseAddOptionsVM AddOptionsVM { get; set; } = new DatabaseAddOptionsVM(new DefaultApplicationOptionsConfiguration());

        public bool IsModifiableDatabaseAndUserAllowedToEdit
        {
            get { return isModifiableDatabaseAndUserAllowedToEdit; }
            set 
            {
                if (isModifiableDatabaseAndUserAllowedToEdit != value)
                {
                    isModifiableDatabaseAndUserAllowedToEdit = value;
                    PropChanged(nameof(IsModifiableDatabaseAndUserAllowedToEdit));
                }
            }
        }

        public ActionCommand ExportCommand { get; set; }
        /// <summary>
        /// Computed on every read and never announced through PropChanged.
        /// </summary>
        public bool ExportAvailable => DeveloperFlags.IsDevelop();

        public string ExportText
        {
            get { return exportTest; }
            set
            {
                if (exportTest != value)
                {
                    exportTest = value;
                    PropChanged(nameof(ExportText));
                }
            }
        }
    }
}
