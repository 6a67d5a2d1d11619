/*
 * Decides at load time whether user management applies and which rights the current Windows user
 * has, then answers feature checks from that static state. A support license skips management
 * unless a developer flag overrides it. Otherwise a local link file names the folder of an XML
 * rights file; the current user's entry, or else a "Default" entry, becomes currentUserRights.
 * With no link file every feature is allowed, and a failed load leaves management active with no
 * rights and returns an error message. Until a load method runs, UserManagementActive is false and
 * all features pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.Licensing;
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base.UserManagement
{
    public static class UserRightsProvider
    {
        #region public methods

        /// <summary>
        /// Runs initialize and shows any returned error text in an application dialog.
        /// </summary>
        public static void LoadUserRightsAndShowErrorIfNecessary()
        {
            string errorMessage = InitializeGetErrorMessageOrNull();
            if (errorMessage != null)
            {
                DialogHelper.ShowError(errorMessage, "ElvoTra User Management Error");
            }
        }

        /// <summary>
        /// With management inactive every feature is allowed; otherwise only rights found in
        /// EffectiveRights pass.
        /// </summary>
        public static bool IsFeatureAllowed(UserRight aFeature)
        {
            if (UserManagementActive == false)
            {
                return true;
            }
            return currentUserRights.EffectiveRights.Contains(aFeature);
        }

        public static bool IsFeatureAllowedAndShowDialogIfNotAllowed(UserRight aFeature)
        {
            var allowed = IsFeatureAllowed(aFeature);
            if (allowed == false)
            {
                ShowMissingUserRights(aFeature);
            }
            return allowed;
        }

        public static void ShowMissingUserRights(UserRight aMissingUserRight)
        {
            DialogHelper.ShowInformation(GetUserRightsMissingMessage(aMissingUserRight),"ElvoTra User Management");
        }

        /// <summary>
        /// A single right gets the detailed message including depending rights; two or more are
        /// listed one per line with a " - " prefix. An empty sequence also takes the list path and
        /// shows just the header.
        /// </summary>
        public static void ShowMissingUserRightsORList(IEnumerable<UserRight> aUserRightsORList)
        {
            if (aUserRightsORList.Count() == 1)
            {
                ShowMissingUserRights(aUserRightsORList.First());
                return;
            }
            var userRightsListString = string.Join("\n", aUserRightsORList.Select(x => " - " + x).ToList());
            DialogHelper.ShowInformation("Current user has no rights for any of the following features:\n\n" + userRightsListString, "ElvoTra User Management");
        }

        public static string GetUserRightsMissingMessage(UserRight aMissingUserRight)
        {
            // Example: a missing right A with depending rights B and C gives the first sentence
            // for "A", then a new line listing "B", "C" as depending features.
            var result = "Current user has no rights for feature \"" + aMissingUserRight + "\"";
            var dependingRights = DependingUserRight.GetDependingRights(aMissingUserRight);
            if (dependingRights.Any())
            {
                var dependingRightsStrings = dependingRights.Select(x => "\"" + x + "\"");
                var dependingRightsString = string.Join(", ", dependingRightsStrings);
                result += "\nor one of the depending features: " + dependingRightsString;
            }
            return result;
        }

        public static string GetAllowedUserRightStringsSemicolonSeparated()
        {
            // Reads EffectiveRights directly, without checking UserManagementActive.
            var allowedList = currentUserRights.EffectiveRights.ToList();
            return string.Join(";", allowedList.Select(x => x.ToString()));
        }

        #region (Mainly) Support and Diagnosis Functions

        public static void LoadUserRightsAndShowErrorInWindowsMessageBoxIfNecessary()
        {
            string errorMessage = InitializeGetErrorMessageOrNull();
            if (errorMessage != null)
            {
                // Prefixes the domain-qualified user name, the same name used to look up the
                // rights entry.
                DialogHelper.ShowWindowsMessageBoxError("Current User: " + WindowsUserHelper.CurrentUserNameWithDomainPrefix +
                    "\n\n" + errorMessage, "ElvoTra User Rights Error");
            }
        }

        #endregion

        #endregion

        #region public properties

        /// <summary>
        /// Only initialize changes this; it stays false until initialize runs.
        /// </summary>
        public static bool UserManagementActive { get; private set; } = false;

        #endregion

        #region private methods

        public static string GetUserRightsFileNameViaLinkFileOrNull()
        {
            // The link file holds, as plain text, the folder path of the user rights file; no link
            // file yields null and therefore no user management.
            var linkFile = ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsLocalLinkFile;
            if (System.IO.File.Exists(linkFile))
            {
                    var targetFilePath = System.IO.File.ReadAllText(linkFile);
                    // A link file pointing to an unreachable folder throws instead of disabling
                    // management, so initialize's catch leaves the user with no rights.
                    if (!System.IO.Directory.Exists(targetFilePath))
                    {
                        throw new System.IO.DirectoryNotFoundException("The local link file\n" +
                            "\"" + linkFile + "\"\n" +
                            "specifies a user rights path which is not accessible:\n" +
                            "\"" + targetFilePath + "\"");
                    }
                    // A trailing backslash is added to the folder path if missing before the
                    // rights file name is appended.
                    return FileHelper.EnsureFolderBackslashIfNotEmpty(targetFilePath) + ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsFileWithoutPath;
            }
            return null;
        }

        public static string InitializeGetErrorMessageOrNull()
        {
            try
            {
                initialize();
                return null;
            }
            catch (Exception e) when (FileExceptionHandler.IsFileException(e))
            {
                // File access problems are logged at info level and returned with only the
                // exception message; any other exception returns its full details.
                Logger.Log("Error accessing User Rights File: " + e.ToString(), LogLevel.Info);
                return "Error accessing User Rights File:\n\n" + e.Message;
            }
            catch (Exception e)
            {
                return "Unhandled Exception. Please send to ElvoTra:\n\n" + e.Message + "\n\n" + e.ToString();
            }
        }

        private static void initialize()
        {
            try
            {
                // A support license enables every feature unless the developer flag
                // SupportLicenseDoesNotEnableAllFeatures is set.
                if (DeveloperFlags.UserManagement.SupportLicenseDoesNotEnableAllFeatures == false && LicenseProvider.SupportLicenseAvailable == true)
                {
                    // don't activate User Management. Allow All Features.
                    UserManagementActive = false;
                }
                else
                {
                    var userRights = loadCurrentUserRightsIfFileExistsOrNull();
                    if (userRights != null)
                    {
                        UserManagementActive = true;
                        currentUserRights = userRights;
                    }
                    else
                    {
                        // No rights file was found, so every feature is allowed.
                        UserManagementActive = false;
                    }
                }
            }
            catch
            {
                // in case of an exception: Fail safe. Activate User Management but with defining no rights.
                UserManagementActive = true;
                currentUserRights = SingleUserRights.CreateWithNoFeatures();
                // throw; rethrows the original exception with its stack trace, which
                // InitializeGetErrorMessageOrNull turns into a message.
                throw;
            }
        }

        private static SingleUserRights loadCurrentUserRightsIfFileExistsOrNull()
        {
            var userRightsFile = GetUserRightsFileNameViaLinkFileOrNull();
            if (userRightsFile == null)
            {
                // feature relevant file not found => assume UserManagement not active
                return null;
            }
            else
            {
                // feature relevant file found => open and parse file
                var typeFactory = new TypeFactory();
                // Both config types are registered before the XML loader is asked to create them.
                typeFactory.RegisterType<AllUserRightsConfig>();
                typeFactory.RegisterType<SingleUserRightsConfig>();
                var allUserRights = PersistenceXMLLoader.LoadConfigFromXmlFile<AllUserRightsConfig>(userRightsFile, typeFactory);
                var allUserRightsModels = ConfigToModelConverter.ConvertConfigToModel(allUserRights);
                var userRights = getCurrentUserOrCreateWithNoFeatures(allUserRightsModels);
                return userRights;
            }
        }

        private static SingleUserRights getCurrentUserOrCreateWithNoFeatures(IEnumerable<SingleUserRights> aAllUserRights)
        {
            var currentUserName = WindowsUserHelper.CurrentUserNameWithDomainPrefix;
            // The user name match ignores case. If no entry matches, the entry named "Default" is
            // used; if neither exists, the user gets no features while management stays active.
            var currentUserRights = aAllUserRights.SingleOrNull(x => x.UserName.Equals(currentUserName, StringComparison.InvariantCultureIgnoreCase));
            if (currentUserRights == null)
            {
                currentUserRights = aAllUserRights.SingleOrNull(x => x.UserName.Equals("Default", StringComparison.InvariantCultureIgnoreCase));
            }
            if (currentUserRights != null)
            {
                return currentUserRights;
            }
            else
            {
                return SingleUserRights.CreateWithNoFeatures();
            }
        }
        #endregion

        #region private Fields

        /// <summary>
        /// Starts with no features and is replaced only when a rights file loads or loading fails.
        /// </summary>
        private static SingleUserRights currentUserRights = SingleUserRights.CreateWithNoFeatures();

        #endregion
    }
}
