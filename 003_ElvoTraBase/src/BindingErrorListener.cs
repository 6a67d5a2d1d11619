using System.Diagnostics;

namespace ElvoTra.Base
{
    /// <summary>
    /// Writes WPF data binding errors to a logger as WPFError.
    /// </summary>
    public class BindingErrorListener : TraceListener
    {
        private readonly ILogger logger;
        private string partialMessage = "";

        private BindingErrorListener(ILogger aLogger)
        {
            logger = aLogger;
        }

        public static void Register(ILogger aLogger)
        {
            PresentationTraceSources.Refresh();
            PresentationTraceSources.DataBindingSource.Listeners.Add(new BindingErrorListener(aLogger));
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Error;
        }

        public override void Write(string message)
        {
            partialMessage += message;
        }

        public override void WriteLine(string message)
        {
            logger.Log("WPF Binding Error: " + partialMessage + message, LogLevel.WPFError);
            partialMessage = "";
        }
    }
}
