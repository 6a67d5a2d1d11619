/*
 * Keeps the process-wide license list in LicenseProvider and answers feature checks against it,
 * applying developer flags that can hide features. LoadLicenses, which every load path here calls,
 * copies files from older versions, reads the saved licenses and adds temporary ones found on
 * drives. It swaps the new list in only when all of those steps succeed. LicenseProviderCPP wraps
 * the same load for a C++ client and turns failures into a message box. It also flattens the
 * loaded list into a LicenseInfos record of version, remaining days, IDs and allowed feature
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.Persistence.VersionUpdater;

namespace ElvoTra.Base.Licensing
{
    public static class LicenseProvider
    {
        /// <summary>
        /// Each successful load replaces the list as a whole rather than changing it in place, so
        /// readers holding the old list keep seeing it.
        /// </summary>
        public static IReadOnlyList<LicenseEntry> Licenses { get; private set; } = new List<LicenseEntry>().AsReadOnly();

        public static void LoadLicensesAndShowErrorIfNecessary()
        {
            try
            {
                LoadLicenses();
            }
            catch (Exception ex)
            {
                // Every exception is swallowed after a dialog, so callers go on with the previous
                // Licenses, which LoadLicenses leaves untouched when it throws.
                if (FileExceptionHandler.IsFileException(ex))
                {
                    DialogHelper.ShowError("Error accessing License File: " + ex.Message, "ElvoTra Error", ex.ToString());
                }
                else
                {
                    DialogHelper.ShowException("Error Loading License File", ex);
                }
            }
        }

        public static void LoadLicenses()
        {
            var aNetworkInterfaces = NetworkInterfaceInfo.GetAllNetworkInterfaces();
            // Copying runs first so that the loader below sees license files carried over from
            // older versions.
            LicenseVersionUpdater.CopyLicenseFilesFromOlderVersionsIfNecessary();

            var fileLicenses = LoaderSaver.LoadOldOrNewLicensesAndRemoveAutoDeletes(aNetworkInterfaces); // may throw FileException
            var temporaryLicenses = TemporaryLicenseLoader.LoadTemporaryLicensesFromAllDrives(aNetworkInterfaces);

            // Saved licenses come before temporary ones. This assignment is the last step, so an
            // exception from either loader keeps the old list.
            Licenses = fileLicenses.Concat(temporaryLicenses).ToList().AsReadOnly();
        }

        /// <summary>
        /// Developer flags can hide the ElvoTraControl and support features as if they were
        /// unlicensed; other features are not affected.
        /// </summary>
        public static bool IsLicenseDisabledDeveloperFlag(LicenseFeature aLicenseFeature)
        {
            if (aLicenseFeature == LicenseFeature.ElvoTraControl)
            {
                if (DeveloperFlags.LicenseManagement.DisableParticleScoutLicense) return true;
            }
            else if (aLicenseFeature == LicenseFeature.ElvoTraControlSupport)
            {
                if (DeveloperFlags.LicenseManagement.DisableSupportLicense) return true;
            }

            return false;
        }

        public static bool HasValidFeature(LicenseFeature aLicenseFeature)
        {
            // The developer flag is checked first, so a disabled feature reads as unlicensed even
            // when a valid license holds it.
            if (IsLicenseDisabledDeveloperFlag(aLicenseFeature)) return false;
            return Licenses.HasValidFeature(aLicenseFeature);
        }

        /// <summary>
        /// Returns its argument unchanged and shows the information dialog only when it is false.
        /// This lets a caller write "if (!ShowNoLicenseInfoIfNotLicensed(x)) return;".
        /// </summary>
        public static bool ShowNoLicenseInfoIfNotLicensed(bool isLicensed)
        {
            if (isLicensed) return true;

            DialogHelper.ShowInformation("Valid License is needed for this action.", "ElvoTra Information");
            return false;
        }

        /// <summary>
        /// Evaluated on every read, so it follows the latest load and developer flags.
        /// </summary>
        public static bool SupportLicenseAvailable => HasValidFeature(LicenseFeature.ElvoTraControlSupport);
    }

    public class LicenseProviderCPP
    {
        /// <summary>
        /// Immutable bundle for the C++ side; every value is set once in the constructor.
        /// </summary>
        public class LicenseInfos
        {
            public LicenseInfos(int aElvoTraControlLicenseVersion, int aElvoTraProjectRemainingDays, string aSystemID, string aServiceID, string aAllServiceIDs, string aAllLicenseIDs, string aAllowedLicenseFeatureStrings, string aConfigurationFolderName)
            {
                ElvoTraControlLicenseVersion = aElvoTraControlLicenseVersion;
                ElvoTraProjectRemainingDays = aElvoTraProjectRemainingDays;
                SystemID = aSystemID;
                ServiceID = aServiceID;
                AllServiceIDs = aAllServiceIDs;
                AllLicenseIDs = aAllLicenseIDs;
                AllowedLicenseFeatureStrings = aAllowedLicenseFeatureStrings;
                ConfigurationFolderName = aConfigurationFolderName;
            }

            public int ElvoTraControlLicenseVersion { get; }
            public int ElvoTraProjectRemainingDays { get; }
            public string SystemID { get; }
            public string ServiceID { get; }
            public string AllServiceIDs { get; }
            public string AllLicenseIDs { get; }
            public string AllowedLicenseFeatureStrings { get; }
            public string ConfigurationFolderName { get; }
        }

        public static void LoadLicensesAndShowErrorOrExpireSoonWarningIfNecessary()
        {
            // The flag is set before loading, so it is already in effect for anything the load
            // displays.
            ProgressDisplayer.IsCPPClientDLL = true;

            var errorMessageOrNull = loadLicensesGetErrorMessageOrNull();

            // On failure the method returns right after the message, without the expiry or
            // no-license warning.
            if (errorMessageOrNull != null)
            {
                DialogHelper.ShowWindowsMessageBoxError(errorMessageOrNull, "ElvoTra License Error"); // works in any case, even when GUI is disabled
                return;
            }

            LicenseProvider.Licenses.ShowExpireSoonOrNoLicenseWarningIfNecessary();
        }

        private static string loadLicensesGetErrorMessageOrNull()
        {
            // Null is returned on success; any failure becomes text that includes the full
            // exception.
            string result = null;
            try
            {
                LicenseProvider.LoadLicenses();
            }
            catch (Exception ex)
            {
                if (FileExceptionHandler.IsFileException(ex))
                {
                    result = "License File Access Problem: " + ex.Message + "\n\n" + ex.ToString(); // normal message, not to be reported to ElvoTra
                }
                else
                {
                    result = "Unhandled Exception. Please send to ElvoTra: " + ex.Message + "\n\n" + ex.ToString();
                }
            }

            return result;
        }

        public static LicenseInfos GetLicenseInfos()
        {
            // Every value is computed from the same list snapshot. ConfigurationFolderName falls
            // back to an empty string so the field is never null.
            var licenses = LicenseProvider.Licenses;
            return new LicenseInfos(
                getElvoTraControlLicenseVersion(licenses),
                getElvoTraProjectRemainingDays(licenses),
                getSystemID(licenses),
                getServiceID(licenses),
                getAllServiceIDs(licenses),
                getAllLicenseIDs(licenses),
                getAllAllowedLicenseFeatureStrings(licenses),
                ElvoTraDirectories.Instance.ConfigurationFolderName ?? "");
        }

        /// <summary>
        /// Result is a ";"-joined, distinct list of feature names from valid, enabled licenses,
        /// minus developer-disabled features, e.g. "ElvoTraControl;ElvoTraProject".
        /// </summary>
        private static string getAllAllowedLicenseFeatureStrings(IEnumerable<LicenseEntry> aLicenses)
        {
            // don't return only the selected license, otherwise order may not match if using more than one license

            var allAllowedFeatures = aLicenses.Where(x => x.IsValidAndNotDisabled)
                                              .SelectMany(x => x.License.Features)
                                              .Distinct().Where(x => !LicenseProvider.IsLicenseDisabledDeveloperFlag(x))
                                              .ToList()
                                              .Select(x => x.ToString())
                                              .ToList();

            // Distinct runs before the flag filter, so the order follows first appearance across
            // licenses in list order. When nothing is allowed the result is an empty string.
            return String.Join(";", allAllowedFeatures);
        }

        private static int getElvoTraControlLicenseVersion(IEnumerable<LicenseEntry> aLicenses)
        {
            var availableElvotraControlLicense = aLicenses.FirstOrNull(x => x.IsValidAndNotDisabled && x.HasFeature(LicenseFeature.ElvoTraControl));
            // Zero means no valid, enabled ElvoTraControl license was found.
            if (availableElvotraControlLicense == null) return 0; // only support license

            return availableElvotraControlLicense.License.LicenseVersion;
        }

        private static int getElvoTraProjectRemainingDays(IEnumerable<LicenseEntry> aLicenses)
        {
            var availableElvoTraProjectLicense = aLicenses.FirstOrNull(x => x.IsValidAndNotDisabled && x.HasFeature(LicenseFeature.ElvoTraProject));
            // -1 means no valid ElvoTraProject license, or one without an expiry day count.
            if (availableElvoTraProjectLicense == null) return -1; // no license

            // For example, a valid project license with ExpiresInDays 12 yields 12, and one whose
            // value is null yields -1.
            var expiresInDays = availableElvoTraProjectLicense.License.ExpiresInDays;
            if (expiresInDays == null) return -1;

            return expiresInDays.GetValueOrDefault();
        }

        private static string getSystemID(IEnumerable<LicenseEntry> aLicenses)
        {
            return aLicenses.GetFirstSystemID();
        }

        private static string getServiceID(IEnumerable<LicenseEntry> aLicenses)
        {
            return aLicenses.GetFirstServiceID();
        }

        private static string getAllServiceIDs(IEnumerable<LicenseEntry> aLicenses)
        {
            // Joins every entry, including invalid, disabled and temporary ones, in list order.
            // Service IDs "A" and "B" give "A,B", and an empty list gives an empty string.
            return String.Join(",", aLicenses.Select(x => x.License.ServiceID).ToList());
        }

        private static string getAllLicenseIDs(IEnumerable<LicenseEntry> aLicenses)
        {
            // Joined the same way as the service IDs, over the license IDs of all entries.
            return String.Join(",", aLicenses.Select(x => x.License.LicenseID).ToList());
        }

        public static string GetSSDDriveLetters()
        {
            return DriveInfoHelper.GetDriveLettersForFixedSSDs();
        }
    }
}
