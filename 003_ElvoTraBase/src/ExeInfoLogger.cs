/*
 * Writes start-up diagnostics for the running process through the given ILogger as three Info
 * entries, in this order: the application name and build version, the executable path, and one
 * multi-line block with the system, user, thread and memory details. A private helper builds a
 * list of the DLL and EXE files next to the executable, with their versions and last write dates,
 * and logs it as one entry while swallowing every failure.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using ElvoTra.PInvoke.Memory.Diagnostics;
using ElvoTra.PInvoke.Threading;

namespace ElvoTra.Base
{
    public class ExeInfoLogger
    {
        public static void Log(string aApplicationName, ILogger aLogger)
        {
            aLogger.Log($"Application Start: {aApplicationName} - Version {ElvoTraApplicationNameAndVersion.ApplicationBuildVersionAndOptionalFlags}", LogLevel.Info);

            var exeName = DirectoryHelper.CurrentExecutableNameWithPath;
            aLogger.Log($"Executable Name: {exeName}", LogLevel.Info);

            var systemInfo = $"System Info:\r\n";

            systemInfo += $"Windows Version: {VersionHelper.GetWindowsOSVersionString()}\r\n";
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so the line reads
            // "Running as 32 bit Application" or "Running as 64 bit Application".
            systemInfo += $"Running as {(IntPtr.Size == 4 ? 32 : 64).ToString()} bit Application\r\n";

            String computerName = "Unknown";
            // Host name lookup can throw; the failure is ignored and "Unknown" stays in the
            // report, so the start-up log goes on past this step.
            try
            {
                computerName = Dns.GetHostName();
            }
            catch { }

            systemInfo += $"Computer / Machine Name: {computerName}\r\n";

            var currentUser = WindowsIdentity.GetCurrent();

            if (currentUser != null)
            {
                systemInfo += $"Current Windows User: {currentUser.Name}\r\n";
            }

            systemInfo += "User is Admin: " + WindowsUserHelper.IsUserAdministrator + "\r\n";
            systemInfo += "Main Thread ID: " + SystemThreadInformation.GetCurrentThreadId().ToString() + "\r\n";

            systemInfo += $"\r\nMemory Info:\r\n{MemoryInfoSnapshot.LongInfoString}";

            // Trim removes whitespace at both ends, such as the \r\n that ends each appended line,
            // before the block is logged as one entry.
            aLogger.Log(systemInfo.Trim(), LogLevel.Info);
        }

        /// <summary>
        /// Lists only the top-level files of the executable's folder, with no subfolders, and logs
        /// them as one entry with one line per file in the form name (version, date). Any
        /// exception, whether for one file or for the whole listing, is swallowed so the listing
        /// cannot break the caller.
        /// </summary>
        private static void logAllAssemblyVersionsInExecutablePath(ILogger logger)
        {
            try
            {
                string versionsString = null;
                var newLineString = "";

                foreach (var fileName in FileLister.GetAllFileNames(DirectoryHelper.GetCurrentExecutablePath(), FileLister.FileListMode.OnlyRootPath))
                {
                    try
                    {
                        var ext = Path.GetExtension(fileName);
                        // The extension includes its dot (".dll"), so a containment test is used
                        // instead of equality; every other file is skipped.
                        if (!(ext.ContainsIgnoreCase("dll") || ext.ContainsIgnoreCase("exe")))
                        {
                            continue;    
                        }

                        var shortName = Path.GetFileName(fileName);
                        string versionString = null;

                        try
                        {
                            // fast version
                            var assemblyName = AssemblyName.GetAssemblyName(fileName);

                            // GetAssemblyName reads managed assembly metadata and throws for files
                            // that are not .NET assemblies, such as native DLLs; only then does
                            // the catch read the file version resource. A null Version takes no
                            // fallback and ends as the placeholder text.
                            if (assemblyName.Version != null)
                            {
                                versionString = VersionHelper.GetVersionString(assemblyName.Version, VersionHelper.VersionStringKind.Major_Minor_Build_Revision);
                            }
                        }
                        catch 
                        {
                            // slow version
                            try
                            {
                                versionString = VersionHelper.GetFileVersionString(System.Diagnostics.FileVersionInfo.GetVersionInfo(fileName), VersionHelper.VersionStringKind.Major_Minor_Build_Revision);
                            }
                            catch { }
                        }

                        if (versionString == default)
                        {
                            versionString = "can not obtain Version Info";
                        }

                        // newLineString is empty for the first entry and becomes \r\n once
                        // versionsString holds text, so lines are joined with no leading break.
                        if (versionsString != null)
                        {
                            newLineString = "\r\n";    
                        }

                        // The last write date uses the current culture's short date format.
                        versionsString = $"{versionsString}{newLineString}{shortName} ({versionString}, {File.GetLastWriteTime(fileName).ToShortDateString()})";
                    }
                    catch (Exception) { }
                }

                versionsString = $"DLLs in Assembly Path:\r\n{versionsString}";
                logger.Log(versionsString, LogLevel.Info);
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Marks a method with log levels for entry, successful return and exception. The constructor
    /// sets all three, with defaults of Info, Info and Warning, so the nullable fields are null
    /// only if code assigns null to them later.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class LogAttribute : Attribute
    {
        public LogLevel? EntryLevel;
        public LogLevel? SuccessLevel;
        public LogLevel? ExceptionLevel;

        public LogAttribute(LogLevel entryLevel = LogLevel.Info, LogLevel successLevel = LogLevel.Info, LogLevel exceptionLevel = LogLevel.Warning)
        {
            EntryLevel = entryLevel;
            SuccessLevel = successLevel;
            ExceptionLevel = exceptionLevel;
        }
    }
}
