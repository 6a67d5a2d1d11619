/*
 * An ILogger whose Log discards every message and does nothing.
 */
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.Base
{
    [ExcludeFromCodeCoverage]
    public class DummyLogger : ILogger
    {
        public void Log(string message, LogLevel level)
        {}
    }
}
