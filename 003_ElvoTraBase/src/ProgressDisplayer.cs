using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ElvoTra.Base {
    public class ProgressDisplayer {
        public class UnitTestApplication : Application { }

        public static readonly object ProgressWindowTag = new object();

        public static bool IsCPPClientDLL;

        public static event Action<ICombinedProgress> OnModalTaskStarted;
        public static event Action OnModalTaskEnded;

        /// <summary>
        /// <para>showProgress</para>
        /// <para>-------------</para>
        /// <para>split this into two windows</para>
        /// <para>1) create progress window:</para>
        /// <para>a) create window that sits off screen to get its width and height in time</para>
        /// <para>b) show window somewhere off screen</para>
        /// <para>c) open modal task</para>
        /// <para>d) show real progress window.</para>
        /// </summary>
        public static void ShowModal(Task aTask, ICombinedProgress aProgress, int aShowAfterMilliseconds = 300) {
            throwIfUnitTest();
            Exception aThisTaskExceptionOrNull = null;
            try {
                OnModalTaskStarted?.Invoke(aProgress);

                var aWindow = createBorderlessWindow();
                aWindow.Tag = ProgressWindowTag;
                aWindow.Title = aProgress.Caption;
                hideWindowOutsideScreenAndShowAtOwnerCenterAfterTime(aWindow, aShowAfterMilliseconds);

                //set content
                var aProgressView = new ProgressView();
                aProgressView.DataContext = aProgress;

                WPFHelper.EnsureSynchronizationContext();
                aWindow.Loaded += async (s, e) => {
                    try {
                        await aTask;
                    }
                    catch(Exception ex) {
                        aThisTaskExceptionOrNull = ex;
                    }
                    finally {
                        aWindow.Close();
                    }
                };
                aWindow.Content = aProgressView;
                aWindow.ShowDialog();
            }
            finally {
                OnModalTaskEnded?.Invoke();
                if(aThisTaskExceptionOrNull != null) {
                    ElvoTraExceptionHelper.ThrowExceptionKeepStackTrace(aThisTaskExceptionOrNull);
                }
            }
        }


        private static Window createBorderlessWindow() {
            var aWindow = new ElvoTraWindow();
            aWindow.UseLayoutRounding = true;
            aWindow.ShowInTaskbar = false;
            aWindow.SizeToContent = SizeToContent.WidthAndHeight;
            aWindow.ResizeMode = ResizeMode.NoResize;
            aWindow.WindowStyle = WindowStyle.None;
            aWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            WindowHelper.SetOwnerToActiveWindow(aWindow);
            if(aWindow.Owner != null && aWindow.Owner.Tag == ProgressWindowTag) {
                aWindow.Owner = Application.Current.MainWindow;
            }
            return aWindow;
        }

        /// <summary>
        /// Hackt das Fenster aus dem Monitor setzt das winodw location auf Manual und zeigt den progress verzögert an.
        /// so ist das Window da wo es hin soll aber erscheint erst mit verzögerung.
        /// (wenn das fenster wirklich im monitor erscheinen soll bleibt snonst manchmal einfach die modale schwarze fläche ohne gerenderte inhalte)
        /// </summary>
        private static void hideWindowOutsideScreenAndShowAtOwnerCenterAfterTime(Window aWindow, int showAfterMilliseconds) {
            aWindow.Left = -100000;
            aWindow.Top = -100000;
            DispatcherTimer adjustWindowPositionTimer = null;

            var contentIsRendered = false;
            var timeIsOver = false;
            var setWindowPositionIfRenderedAndTimeOver = new Action(() => {
                if (timeIsOver && contentIsRendered) {
                    if(!aWindow.IsLoaded) {
                        return;
                    }
                    WindowPositionHelper.AdjustWindowPosition(new WindowOpenInfoAndWindow(aWindow, new WindowOpenInfo(WindowOpenPosition.CenterOwner)));
                    PopupWindow.RegisterBugfixForTeamViewer(aWindow, () => true, () => {
                        WindowPositionHelper.AdjustWindowPosition(new WindowOpenInfoAndWindow(aWindow, new WindowOpenInfo(WindowOpenPosition.CenterOwner)));
                    });
                    if(adjustWindowPositionTimer != null) {
                        adjustWindowPositionTimer.IsEnabled = false;
                    }
                }
            });

            if (showAfterMilliseconds > 0) {
                adjustWindowPositionTimer = new DispatcherTimer();
                adjustWindowPositionTimer.Tick += (s, e) => {
                    timeIsOver = true;
                    setWindowPositionIfRenderedAndTimeOver();
                };
                adjustWindowPositionTimer.Interval = TimeSpan.FromMilliseconds(showAfterMilliseconds);
                adjustWindowPositionTimer.Start();
            } else {
                timeIsOver = true;
            }
            aWindow.ContentRendered += (s, e) => {
                contentIsRendered = true;
                setWindowPositionIfRenderedAndTimeOver();
            };
            aWindow.Closed += (s, e) => {
                adjustWindowPositionTimer?.Stop();
            };
        }

        private static void throwIfUnitTest() {
#if(!UNITTEST)
            if(!IsCPPClientDLL) {
                if(Application.Current == null || Application.Current is UnitTestApplication) {
                    throw new Exception("Unit test darf kein Progress anzeigen");
                }
            }
#endif
        }
    }
}
