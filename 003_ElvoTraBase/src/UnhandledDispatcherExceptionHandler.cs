using System.Windows;
using System.Windows.Threading;

namespace ElvoTra.Base
{
    /// <summary>
    /// Logs exceptions that escape to the WPF dispatcher as errors (which AppLoggerAndErrorHandler
    /// shows to the user) and keeps the application running.
    /// </summary>
    public class UnhandledDispatcherExceptionHandler
    {
        private readonly ILogger logger;

        private UnhandledDispatcherExceptionHandler(ILogger aLogger)
        {
            logger = aLogger;
        }

        /// <summary>
        /// Handles the current application's dispatcher, or the calling thread's when there is no
        /// application.
        /// </summary>
        public static UnhandledDispatcherExceptionHandler Register(ILogger aLogger)
        {
            var handler = new UnhandledDispatcherExceptionHandler(aLogger);
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.UnhandledException += handler.dispatcher_UnhandledException;
            return handler;
        }

        /// <summary>
        /// While false, exceptions are logged but passed on, which ends the application.
        /// </summary>
        public bool HandleExceptions { get; set; } = true;

        private void dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (ElvoTraExceptionHelper.IsKnownExceptionToIgnore(e.Exception))
            {
                e.Handled = true;
                return;
            }
            logger.Log("ElvoTra Dispatcher Unhandled Exception: " + ElvoTraExceptionHelper.GetExceptionMessageWithTargetSite(e.Exception), LogLevel.Error);
            e.Handled = HandleExceptions;
        }
    }
}
