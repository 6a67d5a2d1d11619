/*
 * Holds the state of a percentage bar: whether percentage mode is on, the value, a text and a
 * remaining-time estimate. Report is the IProgress entry point. A null report turns the mode off,
 * and the first real report after that restarts the remaining-time clock. The Percentage setter
 * updates the remaining-time VM under a lock and, for instances made by
 * CreateAndControlTaskBarProgress, the shared taskbar progress. The dummy subclass cycles fake
 * values on a dispatcher timer.
 */
using System;
using System.Windows.Shell;
using System.Windows.Threading;

namespace ElvoTra.Base {
    public class ProgressPercentageVM : VMBase, IProgress<IProgressReportPercentage>, IDisposable {
        /// <summary>
        /// Guards only the percentage field, which may be set from worker threads.
        /// </summary>
        private readonly object lockObject = new object();
        public RemainingTimeVM RemainingTimeVM { get; } = new RemainingTimeVM();

        public ProgressPercentageVM() {
        }
        private bool controlTaskBarProgress;
        /// <summary>
        /// The flag is set by the object initializer after the constructor runs, and only instances
        /// created here touch the taskbar in the setter and in Dispose.
        /// </summary>
        public static ProgressPercentageVM CreateAndControlTaskBarProgress() {
            TaskBarItemProvider.Instance.ProgressValue = 0;
            TaskBarItemProvider.Instance.ProgressState = TaskbarItemProgressState.Normal;
            return new ProgressPercentageVM() {
                controlTaskBarProgress = true,
            };
        }

        private bool usePercentage;
        public bool UsePercentage {
            get => usePercentage; set {
                if(usePercentage != value) {
                    usePercentage = value;
                    PropChanged(nameof(UsePercentage));
                }
            }
        }
        private double percentage;
        public double Percentage {
            get {
                lock(this.lockObject) {
                    return this.percentage;
                }
            }
            // The compare and store happen inside the lock. The early return skips PropChanged, so
            // notifications are raised only for real changes and outside the lock.
            set {
                lock(this.lockObject) {
                    if(this.percentage != value) {
                        this.percentage = value;
                        RemainingTimeVM.SetPercentage(this.percentage);
                        if(controlTaskBarProgress) {
                            // The taskbar expects 0 to 1 while this value is 0 to 100: for example
                            // 42 becomes 0.42. Reading the property re-enters the same lock, which
                            // is allowed because Monitor locks are reentrant.
                            TaskBarItemProvider.Instance.ProgressValue = this.Percentage / 100;
                        }
                    }
                    else
                        return;
                }

                PropChanged(nameof(this.Percentage));
            }
        }

        private string text = "";
        public string Text { get => text; set {
                if(text != value) {
                    text = value;
                    PropChanged(nameof(Text));
                }
            }
        }

        /// <summary>
        /// The check of UsePercentage comes before it is set true, so only the first report after a
        /// null (or the very first one) resets the start time of the remaining-time estimate.
        /// </summary>
        public void Report(IProgressReportPercentage aProgressOrNull) {
            if(aProgressOrNull == null) {
                UsePercentage = false;
                Text = "";
                return;
            }

            if(!UsePercentage) {
                RemainingTimeVM.ResetStartTime();
            }

            Percentage = aProgressOrNull.Percentage;
            Text = aProgressOrNull.Text;
            UsePercentage = true;
        }

        public void Dispose() {
            RemainingTimeVM.Dispose();
            if(controlTaskBarProgress) {
                TaskBarItemProvider.Instance.ProgressState = TaskbarItemProgressState.None;
            }
        }
    }

    public class DummyProgressPercentageVM : ProgressPercentageVM {
        public DummyProgressPercentageVM() {
            Text = "Loading Things";
            // Every 100 ms at idle priority the value grows by 0.632, so it wraps from 100 back to
            // 0 after 159 ticks (100 / 0.632 = 158.2), about 16 seconds. The text switches at 50.
            // UsePercentage is never set here.
            DispatcherTimer aDispatcherTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(100),
                                                                   DispatcherPriority.ApplicationIdle,
                                                                   (sender, e) => {
                                                                      Percentage += .632;
                                                                      if(Percentage >= 100) {
                                                                          Percentage = 0;
                                                                      }
                                                                      if(Percentage < 50) {
                                                                          Text = "First Calculation ...";
                                                                      }
                                                                      else {
                                                                          Text = "Second Calculation ...";
                                                                      }
                                                                  },
                                                                  System.Windows.Application.Current.Dispatcher);
            aDispatcherTimer.Start();
        }
    }
}
