/*
 * Appends each entry to a list that the caller supplies, formatted as performance counter, thread
 * id right-aligned in ten, level left-aligned in eight, and the message. A null list turns Log
 * into a no-op.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ElvoTra.PInvoke.PerformanceCounting;
using ElvoTra.PInvoke.Threading;

namespace ElvoTra.Base
{
    [ExcludeFromCodeCoverage]
    public class StringListLogger : ILogger
    {
        private readonly List<string> LogList;

        public StringListLogger(List<string> aList)
        {
            LogList = aList;
        }

        public void Log(string message, LogLevel level)
        {
            if (LogList != null)
            {
                // The list itself serves as the lock, so a caller that locks it while reading sees
                // no entry added partway through the read.
                lock (LogList)
                {
                    string strThreadId = string.Format("{0,10}", SystemThreadInformation.GetCurrentThreadId());
                    string strLevel = string.Format("{0,-8}", level);

                    string logEntryString = string.Format("{0} | {1} | {2} | {3}", SystemPerformanceCounter.QueryPerformanceCounter(), strThreadId, strLevel, message);

                    LogList.Add(logEntryString);
                }
            }
        }
    }
}
