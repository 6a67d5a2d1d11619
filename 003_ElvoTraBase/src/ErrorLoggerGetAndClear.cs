/*
 * Keeps Error-level messages in memory, each prefixed with a timestamp, until a caller collects
 * them; messages at any other level are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base
{
    public class ErrorLoggerGetAndClear : ILogger
    {
        private readonly object messagesLockObject = new object();
        private readonly List<string> messages = new List<string>();

        public void Log(string message, LogLevel level)
        {
            if (level == LogLevel.Error)
            {
                lock (messagesLockObject)
                {
                    messages.Add(DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ": " + level + " - " + message);
                }
            }
        }

        public List<string> GetAndClearMessages()
        {
            lock (messagesLockObject)
            {
                // The copy and the clear happen inside one lock, so a message logged concurrently
                // lands either in this batch or in the next one, never in both.
                var existingMessages = messages.ToList();
                messages.Clear();
                return existingMessages;
            }
        }
    }
}
