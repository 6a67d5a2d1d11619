/*
 * Bindable state for the database search view: commands, the option, spectra, export and viewer
 * view models, and flags for the options panel, original-spectrum display and database load
 * errors. Flag setters raise PropChanged only when the value actually changes.
 * ShowOriginalSearchSpectrum also raises OnShowOriginalSearchSpectrumChanged so listeners can
 * redraw.
 */
using System;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch
{
    public class DatabaseSearchVM : VMBase
    {
        private bool searchOptionsVisible;
        private bool showOriginalSearchSpectrum;
        private bool showOriginalSearchSpectrumPossible;
        private bool anyDatabaseHasLoadError;

        public ActionCommand OpenPDFReportSettingsCommand { get; set; }

        public ActionCommand ShowDatabaseSelectionCommand { get; set; }
        public ActionCommand<SearchKind> StartSearchCommand { get; set; }
        public ActionCommand TestSearchCommand { get; set; }


        public bool SearchOptionsVisible
        {
            get => searchOptionsVisible;
            set
            {
                if (searchOptionsVisible != value)
                {
                    searchOptionsVisible = value;
                    PropChanged();
                }
            }
        }

        public bool IsLicensed { get; set; }

        /// <summary>
        /// The defaults let the view model exist on its own; DatabaseSearch replaces the options,
        /// spectra and export instances, while SpectrumViewerVM starts null.
        /// </summary>
        public DatabaseSearchOptionsVM SearchOptionsVM { get; set; } = new DatabaseSearchOptionsVM(new DefaultApplicationOptionsConfiguration());
        public SearchSpectraVM SearchSpectraVM { get; set; } = new SearchSpectraVM();

        public DatabaseSearchExportVM DatabaseSearchExportVM { get; set; } = new DatabaseSearchExportVM();

        public SpectrumViewerVM SpectrumViewerVM { get; set; }

        public event Action OnShowOriginalSearchSpectrumChanged;
        public bool ShowOriginalSearchSpectrum
        {
            get => showOriginalSearchSpectrum;
            set
            {
                if (showOriginalSearchSpectrum != value)
                {
                    showOriginalSearchSpectrum = value;
                    PropChanged();
                    // Raised after the field is updated, so handlers reading the property get the
                    // new value.
                    OnShowOriginalSearchSpectrumChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Whether the original-spectrum option applies; set from outside, not derived here.
        /// </summary>
        public bool ShowOriginalSearchSpectrumPossible
        {
            get => showOriginalSearchSpectrumPossible;
            set
            {
                if (showOriginalSearchSpectrumPossible != value)
                {
                    showOriginalSearchSpectrumPossible = value;
                    PropChanged();
                }
            }
        }


        /// <summary>
        /// Set from outside to flag that at least one database failed to load.
        /// </summary>
        public bool AnyDatabaseHasLoadError
        {
            get => anyDatabaseHasLoadError;
            set
            {
                if(anyDatabaseHasLoadError != value)
                {
                    anyDatabaseHasLoadError = value;
                    PropChanged();
                }
            }
        }
    }
}
