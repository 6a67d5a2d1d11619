/*
 * Writes each entry to the console as a marker, the local time in invariant culture, the level and
 * the message. Log is synchronized on the instance, so concurrent calls on the same logger print
 * one at a time.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.Base
{
    [ExcludeFromCodeCoverage]
    public class ConsoleLogger : ILogger
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Log(string message, LogLevel level)
        {
            System.Console.WriteLine(" -- ### -- " + DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + " | " + level + " - " + message);
        }
    }
}
