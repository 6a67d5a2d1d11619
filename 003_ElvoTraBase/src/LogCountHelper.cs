/*
 * Throttles repeated log messages. The first call is logged at once; later calls are only counted,
 * and a background task writes the count, the last call time and the last message once per
 * interval. When an interval passes with no calls, the task ends and the next call is logged at
 * once again. One lock guards the counter and message fields and is shared by the callers and the
 * task. The interval comes from LogInvokeCountAttribute; LogIdentifierAttribute carries no data.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
namespace ElvoTra.Base
{
    [AttributeUsage(AttributeTargets.Method)]
    public class LogIdentifierAttribute : Attribute
    {
        public LogIdentifierAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class LogInvokeCountAttribute : Attribute
    {
        public int LogIntervalInMs { get; set; }

        /// <summary>
        /// The default is one summary at most every 1000 ms.
        /// </summary>
        public LogInvokeCountAttribute(int logIntervalInMs = 1000)
        {
            LogIntervalInMs = logIntervalInMs;
        }
    }

    public class LogCountHelper : IDisposable
    {
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        readonly object lockObject = new object();
        private readonly LogInvokeCountAttribute attribute;
        private readonly ILogger logger;
        private DateTime lastLogTime;
        private string lastLogMessage;
        private int invokeCounter;

        private Task loggerTask;
        private bool taskRunning;
        private LogLevel logLevel = LogLevel.Info;

        public LogCountHelper(LogInvokeCountAttribute aAttribute, ILogger aLogger)
        {
            attribute = aAttribute;
            logger = aLogger;
        }

        public LogLevel LogLevel
        {
            get
            {
                return logLevel;
            }

            set
            {
                if (logLevel != value)
                {
                    logLevel = value;
                }
            }
        }

        public void LogMessage(string message)
        {
            lock (lockObject)
            {
                invokeCounter++;
                lastLogMessage = message;
                lastLogTime = DateTime.Now;
            }
            // The lock is released before startLoggerTask takes it again, so the counter update
            // and the task check are two separate locked steps.
            startLoggerTask();
        }

        private void startLoggerTask()
        {
            lock (lockObject)
            {
                if (taskRunning)
                {
                    return;
                }
                taskRunning = true;
                // The first call is logged here and the counter reset, so it is not counted again.
                // Calls at 0, 200 and 500 ms with a 1000 ms interval give this entry, then
                // "InvokeCounter: 2" at the first tick, then the task stops at the next tick.
                logger.Log("InvokeCounter: 1, First call - " + lastLogMessage, logLevel);
                invokeCounter = 0;
                loggerTask = Task.Run(() => loggerTaskFunction());
            }
        }

        private void loggerTaskFunction()
        {
            while (true)
            {
                // Waits for the interval or for Dispose to cancel; after a cancel the loop ends
                // without writing a final summary.
                cts.Token.WaitHandle.WaitOne(attribute.LogIntervalInMs);
                if (cts.IsCancellationRequested)
                {
                    return;
                }
                lock (lockObject)
                {
                    if (invokeCounter > 0)
                    {
                        logger.Log("InvokeCounter: " + invokeCounter + ", Last call time: " + lastLogTime.ToString("dd.MM.yyyy HH:mm:ss.fff") + " - " + lastLogMessage, logLevel);
                        invokeCounter = 0;
                    }
                    else
                    {
                        // Clearing the flag inside the lock means a concurrent LogMessage either
                        // counts into a tick that still runs or starts a new task itself.
                        taskRunning = false;
                        break;
                    }
                }
            }
        }

        public void Dispose()
        {
            cts.Cancel();
            // Waiting for the task before disposing the token source keeps the loop from using the
            // source after it is disposed.
            loggerTask?.Wait();
            cts.Dispose();
        }
    }
}
