using System;
using System.IO;
using System.Reflection;

namespace ElvoTra.Base
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// The running program's file, or null when there is no entry assembly (e.g. in tests).
        /// </summary>
        public static string CurrentExecutableNameWithPath => Assembly.GetEntryAssembly()?.Location;

        /// <summary>
        /// The folder of the running program, with a trailing backslash.
        /// </summary>
        public static string GetCurrentExecutablePath() => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + "\\";

        public static string GetProgramFilesX86Path() => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

        /// <summary>
        /// For example "C:\".
        /// </summary>
        public static string SystemDriveRootPath => Path.GetPathRoot(Environment.SystemDirectory);
    }
}
