/*
 * Holds the directory name of the current suite and the known suite names, listed newest first
 * from 6.2 to 5.0.
 */
using System.Collections.Generic;

namespace ElvoTra.Base.Persistence.VersionUpdater
{
    public static class SuiteNamesProvider
    {
        /// <summary>
        /// This field is not readonly, so other code can reassign it at runtime.
        /// </summary>
        public static string CurrentSuiteNameForDirectories = "ElvoTra Suite 6.2";
        public static readonly IEnumerable<string> SuiteNames = new List<string>()
        {
            "ElvoTra Suite 6.2",
            "ElvoTra Suite 6.1",
            "ElvoTra Suite 6.0",
            "ElvoTra Suite 5.3",
            "ElvoTra Suite 5.2",
            "ElvoTra Suite 5.1",
            "ElvoTra Suite 5.0",
        };
    }
}
