/*
 * A page view model that holds a database editor and a spectrum viewer fixed at construction, plus
 * search view models that can be set later. Tab selection and delete permission are properties
 * that raise change notifications only when their value actually changes. Changing the tab raises
 * the property notification first and then OnTabIndexChanged. Dispose raises OnDisposed once.
 * SendNavigatedTo only forwards to OnNavigatedToEvent subscribers.
 */
using System;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public class DatabaseCombinedVM : VMPage, IDisposable
    {
        private int selectedTabIndex;
        /// <summary>
        /// Starts as true, so deleting search spectra is allowed until a caller turns it off.
        /// </summary>
        private bool isDeleteSearchSpectrumAllowed = true;

        public DatabaseCombinedVM(DatabaseEditorVM databaseEditorVM, SpectrumViewerVM spectrumViewerVM)
        {
            DatabaseEditorVM = databaseEditorVM;
            SpectrumViewerVM = spectrumViewerVM;
        }

        public DatabaseEditorVM DatabaseEditorVM { get; }
        public SpectrumViewerVM SpectrumViewerVM { get; }
        public SearchSpectraVM SearchSpectraVM { get; set; }
        public DatabaseSearchVM DatabaseSearchVM { get; set; }

        public bool IsLicensed { get; set; }

        public bool IsDeleteSearchSpectrumAllowed
        {
            get { return isDeleteSearchSpectrumAllowed; }
            set
            {
                if (isDeleteSearchSpectrumAllowed != value)
                {
                    isDeleteSearchSpectrumAllowed = value;
                    PropChanged(nameof(IsDeleteSearchSpectrumAllowed));
                }
            }
        }

        public event Action OnTabIndexChanged;

        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                if (selectedTabIndex != value)
                {
                    selectedTabIndex = value;
                    PropChanged(nameof(SelectedTabIndex));
                    // Raised after the property notification and only on a real change, so
                    // handlers already read the new SelectedTabIndex.
                    OnTabIndexChanged?.Invoke();
                }
            }
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
                return;

            // OnDisposed fires before IsDisposed is set, so handlers still see IsDisposed as
            // false; any later Dispose call returns at the guard without raising the event again.
            OnDisposed?.Invoke();

            IsDisposed = true;
        }

        public event Action OnDisposed;
        public event Action OnNavigatedToEvent;

        public void SendNavigatedTo()
        {
            OnNavigatedToEvent?.Invoke();
        }
    }
}
