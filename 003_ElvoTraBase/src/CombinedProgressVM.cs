/*
 * Holds the state shown by a modal progress view: a main text line, a detail text line, a list of
 * extra text progresses and a percentage bar, each handed out through ICombinedProgress as an
 * IProgress sink. Cancellation is opt-in. GetOrCreateCTS lazily creates the token source that
 * CancelCommand cancels, and marks the progress as cancelable so the view can requery its
 * commands. Dispose releases the percentage VM, which resets the taskbar progress, and the token
 * source if one was created.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace ElvoTra.Base {
    /// <summary>
    /// ein display für: Hauptschritt, Unterschritt, Pecentage
    /// </summary>
    public class CombinedProgressVM : VMBase, IDisposable, ICombinedProgress {
        /// <summary>
        /// Stays null until GetOrCreateCTS is called, so running CancelCommand before that does
        /// nothing.
        /// </summary>
        private CancellationTokenSource myCTS;
        private bool isCancelable = false;
        public static ICombinedProgress Create(string aCaption) {
            return new CombinedProgressVM(aCaption);
        }

        /// <summary>
        /// alle steps der Reihe nach (kein Zähler bei langen operationen)
        /// </summary>
        public ProgressTextVM MainTextVM { get; } = new ProgressTextVM();
        /// <summary>
        /// feinstufige angaben (kein Zähler bei langen operationen)
        /// </summary>
        public ProgressTextVM DetailTextVM { get; } = new ProgressTextVM();
        /// <summary>
        /// mehrere Fortschritte zb. für die Files in einem Import
        /// </summary>
        public ObservableCollection<ProgressTextVM> CustomProgressList { get; } = new ObservableCollection<ProgressTextVM>();

        /// <summary>
        /// Creating this VM sets the shared taskbar progress to 0 and Normal right away; Dispose
        /// sets it back to None.
        /// </summary>
        public ProgressPercentageVM PercentageVM { get; } = ProgressPercentageVM.CreateAndControlTaskBarProgress();
        protected CombinedProgressVM(string aCaption) {
            CancelCommand = new ActionCommand(() => { myCTS?.Cancel(); });
            Caption = aCaption;
           
        }


        /// <summary>
        /// Fenster-Titel
        /// </summary>
        public string Caption { get; }

        /// <summary>
        /// Callers may run on worker threads (ShowRunTask uses Task.Run), so the bound collection
        /// is changed on the UI dispatcher. Invoke blocks until the add is done, so the returned
        /// progress is already listed.
        /// </summary>
        public IProgress<string> CreateCustomProgress() {
            var aProgress = new ProgressTextVM();
            Application.Current.Dispatcher.Invoke(() => {
                CustomProgressList.Add(aProgress);
            });
            return aProgress;
        }

        #region ICombinedProgress
        public IProgress<string> MainText => MainTextVM;
        public IProgress<string> DetailText => DetailTextVM;
        public IProgress<IProgressReportPercentage> Percentage => PercentageVM;
        /// <summary>
        /// Passing null to the percentage VM turns percentage mode off and clears its text instead
        /// of reporting a value.
        /// </summary>
        public void Clear() {
            MainTextVM.Report("");
            DetailTextVM.Report("");
            PercentageVM.Report(null);
            Application.Current.Dispatcher.Invoke(()=> {
                CustomProgressList.Clear();
            });
        }

        public bool IsCancelable {
            get => isCancelable; set {
                if(isCancelable == value) {
                    return;
                }

                isCancelable = value;
                PropChanged(nameof(IsCancelable));
                // Makes WPF re-evaluate CanExecute of bound commands, so a cancel button can react
                // to the new state.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public ActionCommand CancelCommand { get; }
        /// <summary>
        /// Repeated calls return the same source, so every caller shares one token and one cancel
        /// button.
        /// </summary>
        public CancellationTokenSource GetOrCreateCTS() {
            if(myCTS != null) {
                return myCTS;
            }
            myCTS = new CancellationTokenSource();
            IsCancelable = true;
            return myCTS;
        }
        #endregion

        /// <summary>
        /// The token source is only disposed if GetOrCreateCTS created one.
        /// </summary>
        public void Dispose() {
            PercentageVM.Dispose();
            myCTS?.Dispose();
        }
    }
}
