using System;
using System.Diagnostics;

namespace ElvoTra.Base
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Leaves one core free for the user interface.
        /// </summary>
        public static int DefaultMaxDegreeOfParallelism => Math.Max(1, Environment.ProcessorCount - 1);

        /// <summary>
        /// Starts a program, or opens a file or URL with its standard program, and lets the started
        /// process take the foreground.
        /// </summary>
        public static Process StartProcessAndBringToFront(string aFileName, string aArgumentsOrNull = null)
        {
            Logger.Log("Start process: " + aFileName + " " + aArgumentsOrNull);
            var startInfo = new ProcessStartInfo(aFileName) { UseShellExecute = true };
            if (aArgumentsOrNull != null)
                startInfo.Arguments = aArgumentsOrNull;
            var process = Process.Start(startInfo);
            try
            {
                process?.WaitForInputIdle(1000);
            }
            catch (InvalidOperationException)
            {
                // a process without a window has no input idle state
            }
            return process;
        }
    }
}
