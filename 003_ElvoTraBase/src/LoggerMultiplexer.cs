/*
 * Passes each message on to a list of loggers and skips levels marked as ignored. A logger already
 * in the list, judged by equality, is not added again. Adding, changing ignored levels and logging
 * are synchronized on the instance, so the loggers receive one message at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ElvoTra.Base
{
    [ExcludeFromCodeCoverage]
    public class LoggerMultiplexer : ILogger
    {
        private readonly List<ILogger> loggerServices = new List<ILogger>();

        /// <summary>
        /// Only the keys matter: a level is ignored while it is present, and the stored bool is
        /// never read.
        /// </summary>
        private readonly Dictionary<LogLevel, bool> ignoreLogLevels = new Dictionary<LogLevel, bool>();

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddLogger(ILogger logger)
        {
            if (!loggerServices.Contains(logger))
            {
                loggerServices.Add(logger);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SetIgnoreLogLevel(LogLevel level, bool ignore)
        {
            if (ignore && !ignoreLogLevels.ContainsKey(level))
            {
                ignoreLogLevels.Add(level, false);
            }
            if (!ignore && ignoreLogLevels.ContainsKey(level))
            {
                ignoreLogLevels.Remove(level);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Log(string message, LogLevel level = LogLevel.Info)
        {
            if (ignoreLogLevels.ContainsKey(level))
                return;

            // Loggers are called in the order they were added; an exception from one stops
            // delivery to the rest and reaches the caller.
            loggerServices.ForEach((logger) =>
            {
                logger.Log(message, level);
            });
        }

        internal void ClearLoggers()
        {
            loggerServices.Clear();
        }
    }
}
