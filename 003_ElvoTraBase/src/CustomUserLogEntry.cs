namespace ElvoTra.Base
{
    /// <summary>
    /// Lets the user write a line of their own into the log file, e.g. to mark when a problem
    /// occurred before sending a support ZIP.
    /// </summary>
    public static class CustomUserLogEntry
    {
        /// <summary>
        /// Asks for the text, prefilled with aPredefinedTextOrNull; cancel writes nothing.
        /// </summary>
        public static void AddCustomLogfileEntry(string aPredefinedTextOrNull)
        {
            var text = GetUserOptions.GetStringFromUserReaskIfEmpty("Text to write into the log file:", "Log entry", aPredefinedTextOrNull);
            if (text != null)
                Logger.Log("Custom user log entry: " + text, LogLevel.UserAction);
        }
    }
}
