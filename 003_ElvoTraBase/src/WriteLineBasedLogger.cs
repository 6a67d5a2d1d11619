/*
 * Formats each entry as performance counter, thread id right-aligned in ten, level left-aligned in
 * eight, and the message. It passes the format string and the arguments to a write-line delegate
 * supplied by the caller.
 */
using System;
using System.Runtime.CompilerServices;
using ElvoTra.PInvoke.PerformanceCounting;
using ElvoTra.PInvoke.Threading;

namespace ElvoTra.Base
{
    public class WriteLineBasedLogger : ILogger
    {
        private readonly Action<string, object[]> WriteLineAction;

        public WriteLineBasedLogger(Action<string, object[]> aWriteLineAction)
        {
            if (aWriteLineAction == null)
            {
                throw new ArgumentNullException("aWriteLineAction");
            }
            WriteLineAction = aWriteLineAction;
        }

        /// <summary>
        /// Logs the counter frequency so the raw counter values in later lines can be turned into
        /// time.
        /// </summary>
        public void LogPerformanceFrequency()
        {
            long pFreq = SystemPerformanceCounter.QueryPerformanceFrequency();
            Log(string.Format("LoggerExtensions.LogPerformanceFrequency: {0}", pFreq), LogLevel.Info);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Log(string message, LogLevel level = LogLevel.Info)
        {
            long time = SystemPerformanceCounter.QueryPerformanceCounter();
            uint threadId = SystemThreadInformation.GetCurrentThreadId();
            // The delegate receives the format string and the argument array unformatted, and
            // because Log is synchronized, it is called once at a time per instance.
            WriteLineAction("{0} | {1, 10} | {2, -8} | {3}", new object[] { time, threadId, level, message});
        }
    }
}
