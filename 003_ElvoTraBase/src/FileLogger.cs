/*
 * Writes log entries to a file whose name is built from the start time, a suffix and a
 * per-instance number, and renames the file on disposal so the name includes the end time. Create
 * opens the file at once, while CreateFileOnFirstLogEntryLogger waits until the first Log call.
 * Each line holds the performance counter, the native thread id, the padded level and the message.
 * Log, autoFlush and Dispose are synchronized on the instance, and a disposed logger ignores later
 * calls. If the folder or the file cannot be created, logging quietly does nothing.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using ElvoTra.PInvoke.PerformanceCounting;
using ElvoTra.PInvoke.Threading;

namespace ElvoTra.Base
{
    public class FileLogger : ILogger, IDisposable
    {
        private const string fullDateFormat = "yyyy-MM-dd_HH-mm-ss";
        private const string timeFormat = "HH-mm-ss";
        private const string fileExtension = ".witeclog";
        /// <summary>
        /// Null until the file opens, when opening fails, and after a successful close in Dispose.
        /// </summary>
        private StreamWriter fileStreamOrNull;
        /// <summary>
        /// Set only by the deferred factory and cleared by the first Log, so a failed deferred open
        /// is tried just once.
        /// </summary>
        private bool createFileOnFirstLog;
        /// <summary>
        /// True when a line has been written since the last explicit flush.
        /// </summary>
        private bool newLogAdded;
        /// <summary>
        /// Empty for the first instance and the instance number otherwise, so loggers made in the
        /// same second with the same suffix get different file names.
        /// </summary>
        private string instanceString;
        private string filePathAndName;
        private readonly string path;
        private readonly string fileSuffix;
        private DateTime fileStartTime;
        private bool isDisposed;

        /// <summary>
        /// This logger's position among all FileLogger instances made in the process, counting from
        /// 0.
        /// </summary>
        private readonly int thisInstanceCounter;
        private static int instanceCounter;

        public static FileLogger CreateFileOnFirstLogEntryLogger(string aPath, string aFileSuffix)
        {
            var fileLogger = new FileLogger(aPath, aFileSuffix);
            fileLogger.createFileOnFirstLog = true;
            return fileLogger;
        }

        public static FileLogger Create(string aPath, string aFileSuffix)
        {
            var fileLogger = new FileLogger(aPath, aFileSuffix);
            fileLogger.createLogFile();
            return fileLogger;
        }

        private FileLogger(string aPath, string aFileSuffix)
        {
            thisInstanceCounter = instanceCounter;
            instanceCounter++;
            path = FileHelper.EnsureFolderBackslashIfNotEmpty(aPath);
            fileSuffix = aFileSuffix;
        }

        private void createLogFile()
        {
            fileStartTime = DateTime.Now;
            instanceString = "";
            if (thisInstanceCounter > 0)
            {
                instanceString = thisInstanceCounter.ToString();
            }
            // For example, instance 2 with suffix App gets a name made of the start time as
            // yyyy-MM-dd_HH-mm-ss, an underscore, App2 and .witeclog, placed under path.
            filePathAndName = path + fileStartTime.ToString(fullDateFormat) + "_" + fileSuffix + instanceString + fileExtension;
            try
            {
                Directory.CreateDirectory(path);
                fileStreamOrNull = new StreamWriter(filePathAndName);
                fileStreamOrNull.AutoFlush = true;
                // The header lines go through Log, which works here only because fileStreamOrNull
                // has already been set.
                createStartLogEntries();
            }
            catch
            {
                // Any failure leaves the logger with no stream, so later Log calls return early.
                fileStreamOrNull = null;
            }
        }

        private void createStartLogEntries()
        {
            Log("# ElvoTra Log File, Version 1.0", LogLevel.Info);
            // Recording the counter frequency lets a reader turn the raw counter values at the
            // start of each line into seconds.
            long pFreq = SystemPerformanceCounter.QueryPerformanceFrequency();
            Log("Performance Frequency = " + pFreq + ", Current System Time is: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), LogLevel.Info);
            Log("Log Source = " + fileSuffix, LogLevel.Info);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Log(string message, LogLevel level)
        {
            if (isDisposed)
                return;

            // A missing stream triggers the deferred open once; a logger from Create whose open
            // failed drops the message.
            if (fileStreamOrNull == null)
            {
                if (createFileOnFirstLog)
                {
                    createFileOnFirstLog = false;
                    createLogFile();
                }
                else
                {
                    return;
                }
            }

            // Still null here means the deferred open failed as well.
            if (fileStreamOrNull == null)
            {
                return;
            }

            string logMessageString = "";
            logMessageString += SystemPerformanceCounter.QueryPerformanceCounter() + " | ";
            // The thread id and its separator are right-aligned together in ten characters, so id
            // 1234 becomes three spaces followed by "1234 | ". The level is left-aligned in eight
            // characters.
            logMessageString += string.Format("{0,10}", SystemThreadInformation.GetCurrentThreadId() + " | ");
            logMessageString += string.Format("{0,-8}", level) + " | " + message;
            fileStreamOrNull.WriteLine(logMessageString);
            newLogAdded = true;
            // Errors force a flush so the entry reaches the file even if the process ends right
            // after.
            if (level == LogLevel.Error)
            {
                autoFlush();
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void autoFlush()
        {
            // Flushes only when something was written since the last flush, then clears the
            // marker.
            if (!newLogAdded)
                return;

            if (fileStreamOrNull == null)
                return;

            fileStreamOrNull.Flush();
            newLogAdded = false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Dispose()
        {
            if (isDisposed)
                return;

            if (fileStreamOrNull != null)
            {
                // The closing lines must go through Log before isDisposed is set, or Log would
                // drop them.
                Log("Dispose Filelogger System Time is: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), LogLevel.Info);
                Log("# ElvoTra Log File Closed", LogLevel.Info);
                try
                {
                    fileStreamOrNull.Flush();
                    fileStreamOrNull.Close();
                    fileStreamOrNull = null;
                }
                catch { }
                addEndTimeToLogFileName();
            }
            isDisposed = true;
        }

        /// <summary>
        /// Renames the file so its name shows both the start and the end time; if the move fails,
        /// the file keeps its first name.
        /// </summary>
        private void addEndTimeToLogFileName()
        {
            if (filePathAndName == null)
                return;

            DateTime endTime = DateTime.Now;
            string endTimeString;
            // On the same day only the end time is added, so an end at 17-40-05 gives the start
            // stamp, then _to_17-40-05_, then the suffix; on a later day the full end date is
            // used.
            if (endTime.Date == fileStartTime.Date)
            {
                endTimeString = endTime.ToString(timeFormat);
            }
            else
            {
                endTimeString = endTime.ToString(fullDateFormat);
            }

            string newFilePathAndName = path + fileStartTime.ToString(fullDateFormat) + "_to_" + endTimeString + "_" + fileSuffix + instanceString + fileExtension;
            try
            {
                File.Move(filePathAndName, newFilePathAndName);
            }
            catch { }
        }
    }
}
