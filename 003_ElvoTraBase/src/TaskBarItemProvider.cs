using System.Windows;
using System.Windows.Shell;

namespace ElvoTra.Base
{
    /// <summary>
    /// The taskbar progress of the application's main window. Values may be set from any thread;
    /// they reach the taskbar once a window is registered.
    /// </summary>
    public class TaskBarItemProvider
    {
        public static TaskBarItemProvider Instance { get; } = new TaskBarItemProvider();

        private TaskbarItemInfo taskbarItemInfoOrNull;
        private double progressValue;
        private TaskbarItemProgressState progressState;

        /// <summary>
        /// Call on the UI thread.
        /// </summary>
        public static void RegisterWindow(Window aWindow)
        {
            Instance.taskbarItemInfoOrNull ??= new TaskbarItemInfo();
            aWindow.TaskbarItemInfo = Instance.taskbarItemInfoOrNull;
            Instance.update();
        }

        public double ProgressValue
        {
            get => progressValue;
            set
            {
                progressValue = value;
                update();
            }
        }

        public TaskbarItemProgressState ProgressState
        {
            get => progressState;
            set
            {
                progressState = value;
                update();
            }
        }

        private void update()
        {
            var info = taskbarItemInfoOrNull;
            info?.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                info.ProgressValue = progressValue;
                info.ProgressState = progressState;
            }));
        }
    }
}
