/*
 * Writes messages to the Windows event log under a given source and maps each level to
 * Information, Warning or Error. When a mask is set, only levels at or above it are written.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.Base
{
    [ExcludeFromCodeCoverage]
    public class WindowsEventLogger : ILogger
    {
        private readonly string eventSrcName;
        private readonly LogLevel? logMask;
      
        public WindowsEventLogger(string aEventSrcName, LogLevel? aLogMask = null)
        {
            eventSrcName = aEventSrcName;
            logMask = aLogMask;
        }

        public void Log(string message, LogLevel level)
        {
            // The comparison uses the numeric values of the enum, so which levels pass depends on
            // the numeric order of LogLevel.
            if (logMask == null || level >= logMask)
            {
                EventLog.WriteEntry(eventSrcName, message, elvotraLogLevelToEventLogEntryType(level));
            }
        }

        private static EventLogEntryType elvotraLogLevelToEventLogEntryType(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug:
                case LogLevel.Info:
                case LogLevel.SensitiveInfo:
                    return EventLogEntryType.Information;
                case LogLevel.Warning:
                    return EventLogEntryType.Warning;
                case LogLevel.Error:
                case LogLevel.WPFError:
                    return EventLogEntryType.Error;
                // UserAction is written as Information, the same as Info.
                case LogLevel.UserAction:
                    return EventLogEntryType.Information;
                default:
                    // Any level not listed throws, and the exception leaves Log and reaches the
                    // caller.
                    throw new Exception("LogLevel: " + level + " unknown");
            }
        }
    }
}
