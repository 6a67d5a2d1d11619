using System;
using System.Windows;

namespace ElvoTra.Base
{
    public static class WPFApplicationHelper
    {
        /// <summary>
        /// Names the application and makes sure a WPF Application exists, also for console
        /// programs that only show dialogs; such an application ends only on explicit shutdown.
        /// </summary>
        public static void InitializeWPFApplication(string aApplicationName)
        {
            ElvoTraApplicationNameAndVersion.ApplicationName = aApplicationName;
            if (Application.Current == null)
            {
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            }
        }

        /// <summary>
        /// Cancels a Windows sign-out or shutdown while aShouldCancel returns true.
        /// </summary>
        public static void EnsureUserCanNotEndSession(Func<bool> aShouldCancel)
        {
            Application.Current.SessionEnding += (s, e) =>
            {
                if (aShouldCancel())
                {
                    Logger.Log("Session ending cancelled: " + e.ReasonSessionEnding, LogLevel.Warning);
                    e.Cancel = true;
                }
            };
        }
    }
}
