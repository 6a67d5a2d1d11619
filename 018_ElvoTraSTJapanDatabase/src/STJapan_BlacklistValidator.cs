/*
 * Checks the .stx access files in a database directory against a blocklist kept as an embedded
 * resource and throws when one is denied. Resource entries whose key starts with Dongle_ or
 * AccessFile_ become locked entries whose name is the key without the prefix and whose reason is
 * the entry's value; other entries are ignored. ValidateAccessFilesInDirectory lists the
 * directory's .stx file names and passes them with these entries to
 * ThrowIfAnyLockInfoMatchesAccessFile, which returns normally only when no entry matches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.STJapanDatabase
{
    public static class STJapan_BlacklistValidator
    {
        /// <summary>
        /// A new ResourceManager is created on every access of this property.
        /// </summary>
        private static ResourceManager BlacklistResource => new ResourceManager(typeof(STJapan_Blacklist).FullName, System.Reflection.Assembly.GetExecutingAssembly());

        [ExcludeFromCodeCoverage]
        internal class LockedInformation
        {
            public readonly string deniedName;
            public readonly string deniedReason;

            protected LockedInformation(string deniedName, string deniedReason)
            {
                this.deniedName = deniedName;
                this.deniedReason = deniedReason;
            }
        }

        [ExcludeFromCodeCoverage]
        internal class LockedDongleInformation : LockedInformation
        {
            public LockedDongleInformation(string dongleNumber, string deniedReason) : base(dongleNumber, deniedReason)
            { }
        }

        [ExcludeFromCodeCoverage]
        internal class LockedAccessFileInformation : LockedInformation
        {
            public LockedAccessFileInformation(string fileName, string reason) : base(fileName, reason)
            { }
        }

        internal static IEnumerable<LockedInformation> GetLockedInfosFromResourceFile(ResourceManager aResourceManager)
        {
            // Reads only the invariant-culture set without falling back to parent cultures; the
            // list is filled completely before the set is disposed at the end of the using block.
            using (ResourceSet resourceSet = aResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false))
            {
                List<LockedInformation> lockInformations = new List<LockedInformation>();

                foreach (System.Collections.DictionaryEntry resource in resourceSet)
                {
                    string resourceName = resource.Key.ToString();
                    if (resourceName.StartsWith(DonglePrefix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        lockInformations.Add(new LockedDongleInformation(resourceName.RemoveLockedInfoPrefix(DonglePrefix), (string)resource.Value));
                    }
                    if (resourceName.StartsWith(AccessFilePrefix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        lockInformations.Add(new LockedAccessFileInformation(resourceName.RemoveLockedInfoPrefix(AccessFilePrefix), (string)resource.Value));
                    }
                }

                return lockInformations;
            }
        }

        static readonly string DonglePrefix = "Dongle_";
        static readonly string AccessFilePrefix = "AccessFile_";

        /// <summary>
        /// Regex.Replace removes each case-insensitive occurrence of the prefix anywhere in the
        /// key; both prefixes contain no regex metacharacters, so they match literally.
        /// </summary>
        private static string RemoveLockedInfoPrefix(this string OriginalString, string PrefixToRemove)
        {
            return Regex.Replace(OriginalString, PrefixToRemove, string.Empty, RegexOptions.IgnoreCase);
        }

        [ExcludeFromCodeCoverage]
        public static void ValidateAccessFilesInDirectory(string aDatabasePath)
        {
            IEnumerable<string> accessFiles = GetSTXFilesInPath(aDatabasePath);
            ThrowIfAnyLockInfoMatchesAccessFile(accessFiles, GetLockedInfosFromResourceFile(BlacklistResource).ToList());
        }

        [ExcludeFromCodeCoverage]
        private static IEnumerable<string> GetSTXFilesInPath(string aDatabasePath)
        {
            DirectoryInfo databaseDirectoryInfo = new DirectoryInfo(aDatabasePath);

            // Returns bare file names without the directory, materialized so the directory is
            // enumerated once; a missing directory makes EnumerateFiles throw
            // DirectoryNotFoundException.
            return databaseDirectoryInfo.EnumerateFiles("*.stx").Select(fi => fi.Name).ToList();
        }

        internal static void ThrowIfAnyLockInfoMatchesAccessFile(IEnumerable<string> accessFileNames, IEnumerable<LockedInformation> lockInfos)
        {
            lockInfos.ToList().ForEach(aLockInfo =>
            {
                // Matching is a case-insensitive prefix test, so an entry named 1234 denies both
                // 1234.stx and 12345_a.stx; entries are checked in list order and the first match
                // throws.
                string matchingAccessFileName = accessFileNames.FirstOrNull(aFileName => aFileName.StartsWith(aLockInfo.deniedName, StringComparison.InvariantCultureIgnoreCase));

                if (!string.IsNullOrEmpty(matchingAccessFileName))
                {
                    // Dongle entries report the file, the denied name and the reason; access-file
                    // entries report the file and the reason.
                    if (aLockInfo is LockedDongleInformation)
                    {
                        throw new AccessDongleDeniedException(matchingAccessFileName, aLockInfo.deniedName, aLockInfo.deniedReason);
                    }
                    else if (aLockInfo is LockedAccessFileInformation)
                    {
                        throw new AccessFileDeniedException(matchingAccessFileName, aLockInfo.deniedReason);
                    }
                }
            });
        }
    }
}
