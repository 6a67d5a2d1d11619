/*
 * Wraps any delegate that takes a message and a level as an ILogger, passing each Log call on
 * unchanged; a null delegate is rejected when the logger is built.
 */
using System;

namespace ElvoTra.Base
{
    public class ActionLogger : ILogger
    {
        public delegate void LogAction(string message, LogLevel level);

        private readonly LogAction logAction;

        public ActionLogger(LogAction aLogAction)
        {
            logAction = aLogAction ?? throw new ArgumentNullException("logAction");
        }

        public void Log(string message, LogLevel level)
        {
            logAction.Invoke(message, level);
        }
    }
}
