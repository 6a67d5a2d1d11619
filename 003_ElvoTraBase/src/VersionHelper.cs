/*
 * Formats version numbers as dotted strings of one to four parts, taken from the running assembly,
 * a Version or a FileVersionInfo. The running version comes from OverrideVersionOrNull when that
 * static property is set, otherwise from the assembly containing VersionHelper, and
 * GetRunningVersionString passes it to GetVersionString. Other helpers prune less detailed
 * duplicates from a list, parse a version string without throwing, and return the runtime's OS
 * description.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ElvoTra.Base
{
    public static class VersionHelper
    {
        /// <summary>
        /// Each member names how many leading parts appear in the formatted string, separated by
        /// dots.
        /// </summary>
        public enum VersionStringKind
        {
            Major,
            Major_Minor,
            Major_Minor_Build,
            Major_Minor_Build_Revision
        }
        
        public static string GetRunningVersionString(VersionStringKind aKind = VersionStringKind.Major_Minor_Build_Revision)
        { return GetVersionString(getRunningVersion(), aKind);}

        /// <summary>
        /// Static and shared across the process. Setting it changes what every later
        /// GetRunningVersionString call returns until it is set back to null.
        /// </summary>
        public static Version? OverrideVersionOrNull { get; set; }

        static Version getRunningVersion()
        {
            if (OverrideVersionOrNull != null)
                return OverrideVersionOrNull;

            // GetExecutingAssembly returns the assembly holding this code, not the application's
            // entry assembly.
            var lVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if (lVersion == null)
                throw new Exception("VersionHelper: Could not get Assembly Version");

            return lVersion;

        }

        /// <summary>
        /// Parts a Version lacks print as -1: new Version(1, 2) with Major_Minor_Build gives
        /// "1.2.-1". Values cast from outside the enum fall back to Version.ToString().
        /// </summary>
        public static string GetVersionString(Version aVersion, VersionStringKind aKind = VersionStringKind.Major_Minor_Build_Revision)
        {
            switch(aKind)
            {
                case VersionStringKind.Major:
                    return aVersion.Major.ToString();
                case VersionStringKind.Major_Minor:
                    return aVersion.Major.ToString() + "." + aVersion.Minor.ToString();
                case VersionStringKind.Major_Minor_Build:
                    return aVersion.Major.ToString() + "." + aVersion.Minor.ToString() + "." + aVersion.Build.ToString();
                case VersionStringKind.Major_Minor_Build_Revision:
                    return  aVersion.Major.ToString() + "." + aVersion.Minor.ToString() + "." + aVersion.Build.ToString() + "." + aVersion.Revision.ToString();
                default:
                    return aVersion.ToString();
            }
        }

        /// <summary>
        /// Same layout as GetVersionString, with FilePrivatePart as the fourth part.
        /// </summary>
        public static string GetFileVersionString(FileVersionInfo aVersion, VersionStringKind aKind = VersionStringKind.Major_Minor_Build_Revision)
        {
            switch (aKind)
            {
                case VersionStringKind.Major:
                    return aVersion.FileMajorPart.ToString();
                case VersionStringKind.Major_Minor:
                    return aVersion.FileMajorPart.ToString() + "." + aVersion.FileMinorPart.ToString();
                case VersionStringKind.Major_Minor_Build:
                    return aVersion.FileMajorPart.ToString() + "." + aVersion.FileMinorPart.ToString() + "." + aVersion.FileBuildPart.ToString();
                case VersionStringKind.Major_Minor_Build_Revision:
                    return aVersion.FileMajorPart.ToString() + "." + aVersion.FileMinorPart.ToString() + "." + aVersion.FileBuildPart.ToString() + "." + aVersion.FilePrivatePart.ToString();
                default:
                    return aVersion.ToString();
            }
        }

        /// <summary>
        /// Drops any version whose Build is -1 when another version has the same major and minor
        /// and a known build. Example: 1.2, 1.2.3 and 1.4 give 1.2.3 and 1.4, and 1.4 stays because
        /// no 1.4.x is present. Because Except is a set operation, equal versions also appear only
        /// once in the result.
        /// </summary>
        public static List<Version> RemoveDuplicatesWithLessDetails(IEnumerable<Version> aVersions)
        {
            var aWCVersionsWithRevision = aVersions.Where(x => x.Build != -1).ToList();

            var aWCVersionsWithUnknownBuild = aVersions.Where(x => x.Build == -1).ToList();

            IEnumerable<Version>? aWCVersionsWithUnknownBuildAndExistingKnownBuild = null;

            aWCVersionsWithUnknownBuildAndExistingKnownBuild = aWCVersionsWithUnknownBuild.Where(x => aWCVersionsWithRevision.Any(y =>
                                                                                                    x.Major == y.Major &&
                                                                                                    x.Minor == y.Minor &&
                                                                                                    y != x));

            return aVersions.Except(aWCVersionsWithUnknownBuildAndExistingKnownBuild).ToList();
        }


        /// <summary>
        /// Version.TryParse needs two to four numeric parts, so "1" gives null, while "1.2" gives a
        /// version whose Build and Revision are -1.
        /// </summary>
        public static Version? StringToVersionOrNull(string aVersionString)
        {
            if (Version.TryParse(aVersionString, out var version))
                return version;

            return null;

        }

        /// <summary>
        /// Returns RuntimeInformation.OSDescription unchanged, on whatever operating system the
        /// process runs.
        /// </summary>
        public static string GetWindowsOSVersionString()
        {
            var lVersionString = RuntimeInformation.OSDescription;

            return lVersionString;
        }
    }
}
