/*
 * Sets up logging and error reporting for the process. Construction adds file, error-popup and
 * console logger services to the shared Logger, then hooks binding errors, app-domain unhandled
 * exceptions and dispatcher exceptions, and finally logs executable info. Dispose logs the
 * application end, closes the file logger and clears every logger service. One instance should be
 * created at startup and disposed at shutdown, because the logger services are shared and static.
 */
using System.Diagnostics;

namespace ElvoTra.Base
{
    public class AppLoggerAndErrorHandler : System.IDisposable
    {
        private readonly FileLogger fileLogger = null;
        public readonly UnhandledDispatcherExceptionHandler DispExHandler;


        public AppLoggerAndErrorHandler(string aLogPath, string aLogFileNamePrefix)
        {
            // The file logger is added first, so the later setup steps, including ExeInfoLogger at
            // the end, already write to the log file.
            fileLogger = FileLogger.Create(aLogPath, aLogFileNamePrefix);
            Logger.AddLoggerService(fileLogger);
            registerShowErrorsInExceptionDisplayer();
            Logger.AddLoggerService(new ConsoleLogger());

            BindingErrorListener.Register(Logger.Instance);
            var appName = getAppliationNameOrProcess();
            UnhandledExceptionLoggerCurrentAppDomain.Register(Logger.Instance, aMessage =>
            {
                DialogHelper.ShowWindowsMessageBoxError(aMessage, "ElvoTra Software Exception - " + appName + " + Process Terminating");
            });

            DispExHandler = UnhandledDispatcherExceptionHandler.Register(Logger.Instance);

            ExeInfoLogger.Log(appName, Logger.Instance);
        }


        /// <summary>
        /// Falls back to the process name, and to a fixed placeholder if that lookup throws, so the
        /// dialog title and the exe info log get a name.
        /// </summary>
        private static string getAppliationNameOrProcess()
        {
            var appName = ElvoTraApplicationNameAndVersion.ApplicationName;
            if (appName == null)
            {
                try
                {
                    appName = Process.GetCurrentProcess().ProcessName;
                }
                catch(System.Exception)
                {
                    appName = "<No Application Name>";
                }
            }
            return appName;
        }


        private void registerShowErrorsInExceptionDisplayer()
        {
            Logger.AddLoggerService(new ActionLogger((aMessage, level) =>
            {
                // Only error levels open the exception display; info and other levels pass through
                // this service silently.
                if (level == LogLevel.Error || level == LogLevel.WPFError)
                {
                    ExceptionDisplayer.ShowError(aMessage, false);
                }
            }));
        }


        public void Dispose()
        {
            Logger.Log("Application End", LogLevel.Info);
            fileLogger?.Dispose();
            Logger.ClearLoggerServices();
        }
    }
}
