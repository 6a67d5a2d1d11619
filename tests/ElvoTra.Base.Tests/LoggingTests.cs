/*
 * Registers a file logger in a fresh temporary folder and logs one line through the static Logger.
 * It then checks that the line reached the single file written there.
 */
using System;
using System.IO;
using System.Linq;
using ElvoTra.Base;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void LoggedLineIsWrittenToTheFile()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var fileLogger = FileLogger.Create(folder, "Test");
            Logger.AddLoggerService(fileLogger);
            try
            {
                Logger.Log("measurement started", LogLevel.Warning);
            }
            finally
            {
                // The logger is unregistered in finally, so no later test logs into a disposed
                // logger.
                Logger.ClearLoggerServices();
                fileLogger.Dispose();
            }

            var lines = File.ReadAllLines(Directory.GetFiles(folder).Single());
            Assert.Contains(lines, x => x.Contains("measurement started"));
            Directory.Delete(folder, true);
        }
    }
}
