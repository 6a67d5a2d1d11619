/*
 * Logs unhandled exceptions of the current AppDomain and supplies helpers for formatting and
 * rethrowing exceptions, plus a parse exception type. Register subscribes a handler that filters
 * known ignorable exceptions through ElvoTraExceptionHelper and formats the rest with
 * GetExceptionMessageWithTargetSite. It logs them as errors and, when the runtime reports that the
 * process is terminating, passes the same text to an optional callback.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;

namespace ElvoTra.Base
{
    public class UnhandledExceptionLoggerCurrentAppDomain
    {
        /// <summary>
        /// The created instance is not stored; the AppDomain event's delegate references it and
        /// keeps it alive. Each call adds another subscription, so calling Register twice logs
        /// every exception twice.
        /// </summary>
        public static void Register(ILogger aLogger)
        {
            var logger = new UnhandledExceptionLoggerCurrentAppDomain(aLogger);
        }
        public static void Register(ILogger aLogger, Action<string> aOnTerminatingErrorAction)
        {
            var logger = new UnhandledExceptionLoggerCurrentAppDomain(aLogger);
            logger.OnTerminatingError += aOnTerminatingErrorAction;
        }
        /// <summary>
        /// Set only through the second Register overload and invoked only for terminating
        /// exceptions.
        /// </summary>
        private event Action<string> OnTerminatingError;
        private readonly ILogger logger;
        private UnhandledExceptionLoggerCurrentAppDomain(ILogger aLogger)
        {
            AppDomain.CurrentDomain.UnhandledException += currentAppDomain_UnhandledException;
            logger = aLogger;
        }
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private void currentAppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Everything is wrapped so that a failing logger or callback cannot throw out of the
            // unhandled-exception handler itself.
            try
            {
                object exceptionObject = e.ExceptionObject;
                bool terminating = e.IsTerminating;
                if (ElvoTraExceptionHelper.IsKnownExceptionToIgnore(exceptionObject))
                {
                    return;
                }
                string message = ElvoTraExceptionHelper.GetExceptionMessageWithTargetSite(exceptionObject);
                string prefix = "\r\n\r\nElvoTra Current AppDomain Unhandled Exception";
                if (terminating)
                {
                    prefix += " !!!Process Terminating!!!";
                }
                // The marker is appended after the exception text, e.g. '<message>\r\n\r\nElvoTra
                // Current AppDomain Unhandled Exception !!!Process Terminating!!!'.
                message += prefix;
                logger.Log(message, LogLevel.Error);
                if (terminating)
                {
                    OnTerminatingError?.Invoke(message);
                }
            }
            catch  {               }
        }
    }
    public static class ElvoTraExceptionHelper
    {
        public static void ThrowExceptionKeepStackTrace(Exception aException)
        {
            // Rethrows aException with its original stack trace preserved, instead of resetting it
            // as 'throw aException' would.
            ExceptionDispatchInfo.Capture(aException).Throw();
        }
        public static bool IsKnownExceptionToIgnore(object aExceptionObject)
        {
            // Matches only a COMException with exactly this error code. The unhandled-exception
            // handler drops such exceptions without logging them.
            if(aExceptionObject is COMException comE && comE.ErrorCode == -2147221040)
            {
                return true;
            }
            return false;
        }
        public static string GetExceptionMessageWithTargetSite(object aExceptionObject)
        {
            // Takes object because UnhandledExceptionEventArgs.ExceptionObject need not be an
            // Exception. Non-exception objects are shown through their ToString.
            if (aExceptionObject == null)
            {
                return "Unknown Exception: ExceptionObject is <null>";
            }
            if (aExceptionObject is Exception e)
            {
                string targetString = "";
                if (e.TargetSite != null)
                {
                    targetString = $"\n\nTarget Site: {e.TargetSite}";
                }
                // The result is Message, a blank line, the full ToString with stack trace, and the
                // target method when it is known.
                return $"{e.Message}\n\n{e}{targetString}";
            }
            else
            {
                return $"Unknown Exception: {aExceptionObject}";
            }
        }
    }
    [Serializable]
    public class ElvoTraParseException : Exception
    {
        public ElvoTraParseException(string aMessage) : base(aMessage) { }
        public static ElvoTraParseException Format(string aMessage, string aLine, int aLineNumber)
        {
            aLine = StringHelper.TruncateAddSuffixIfTooLong(aLine, 250, "[...]");
            return new ElvoTraParseException($"{aMessage}\n(Line {aLineNumber}: {aLine})");
        }
    }
}
