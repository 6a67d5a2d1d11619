/*
 * Starts the user rights editor and runs it in one window. The constructor does its steps in a
 * fixed order: single-instance token, WPF setup and logging, license check, finding or creating
 * the rights file, a load-and-save write test, the manager, then the view model and window. Each
 * step that cannot continue shows a dialog and throws UserRightsNotStartedException to abort
 * startup. After startup, events from UserRightsManager drive saving, reloading, deactivation and
 * the window title, all against the one rights file path found at startup.
 */
using System;
using System.Windows;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.UserManagement;
using Licensing = ElvoTra.Base.Licensing;

namespace ElvoTra.UserManagerApp
{
    /// <summary>
    /// Owns the startup resources and is disposable so the token and logger can be released after
    /// the application exits.
    /// </summary>
    class Main : IDisposable
    {
        private readonly MainWindow mainWindow;
        private readonly SingleInstanceToken singleInstanceToken; // must be disposed after exit
        private readonly AppLoggerAndErrorHandler errorHandler;   // must be disposed after exit

        private readonly UserRightsManager userRightsManager;

        public Main()
        {
            // The token comes first, so a second launch stops before any dialog, log or file work.
            singleInstanceToken = createSingleInstanceTokenOrThrow();

            WPFApplicationHelper.InitializeWPFApplication("ElvoTra User Manager");
            errorHandler = new AppLoggerAndErrorHandler(ElvoTraDirectories.Instance.UserManagerAppLogfilePath, "UserManager");

            Licensing.LicenseProvider.LoadLicensesAndShowErrorIfNecessary();
            shutdownIfNoLicense();

            // The write test and the manager both use this path, so it must be resolved before
            // either of them.
            var userRightsFileName = getUserRightsFileNameOrCreateLocalLinkFileOrThrow();
            loadAndSaveConfigurationOrShowErrorAndThrow(userRightsFileName);

            userRightsManager = createUserRightsManager(userRightsFileName);

            // The title update needs both mainWindow and userRightsManager set, so the window is
            // created last.
            VM = new MainVM();
            VM.UserRightsManagerVM = userRightsManager.VM;

            mainWindow = createMainWindow(VM, userRightsManager);
            updateMainWindowTitle();
        }

        public void Dispose()
        {
            // Null-conditional calls let Dispose run even when a field is null.
            singleInstanceToken?.Dispose();
            errorHandler?.Dispose();
        }

        private void shutdownIfNoLicense()
        {
            // The developer flag lets this method go on without shutting down even when no User
            // Management license is valid.
            var isSupportEnabledLicense = DeveloperFlags.UserManagement.SupportLicenseEnablesUserManagementLicense;

            if (Licensing.LicenseProvider.HasValidFeature(Licensing.LicenseFeature.UserManagement) == false && isSupportEnabledLicense == false)
            {
                var text = "You have no license installed for ElvoTra User Management.";
                // The deactivation offer is shown only when the local link file exists, because
                // deactivation works by deleting that file.
                if (System.IO.File.Exists(ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsLocalLinkFile))
                {
                    if (DialogHelper.ShowYesNo(text + "\n\nDo you want to disable User Management on this computer (maybe special rights required)?").IsYesOrOK())
                    {
                        // Return skips the Shutdown below. Deactivation shuts down by itself, but
                        // only after the file is deleted.
                        deactivateUserRightsAndShutdown();
                        return;
                    }
                }
                else
                {
                    DialogHelper.ShowWarning(text);
                }
                System.Windows.Application.Current.Shutdown();
            }
        }

        private static MainWindow createMainWindow(MainVM aVM, UserRightsManager aUserRightsManager)
        {
            var mainWindow = new MainWindow
            {
                DataContext = aVM,
            };
            // Setting Cancel to true keeps the window open when the manager reports that closing
            // is not OK, for example when the user declines to leave unsaved changes.
            mainWindow.Closing += (s, e) => { e.Cancel = aUserRightsManager.IsCloseOkAskUser() == false; };
            // Closing the window ends the whole application, not just the view.
            mainWindow.Closed += (s, e) => { Application.Current.Shutdown(); };
            mainWindow.Show();
            return mainWindow;
        }

        private static SingleInstanceToken createSingleInstanceTokenOrThrow()
        {
            var result = SingleInstanceToken.CreateOrNullShowAlreadyRunning("DC6CE65B-40CD-49B6-96EC-BC24B868FC1D", "ElvoTra User Manager");
            // Null means no token was obtained for this instance. Throwing stops the constructor
            // before any other setup.
            if (result == null)
                throw new UserRightsNotStartedException();
            return result;
        }

        private static void loadAndSaveConfigurationOrShowErrorAndThrow(string aFileName)
        {
            try
            {
                // By loading and saving we check write access
                var config = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<AllUserRightsConfig>(aFileName);
                // Saving straight after loading is what makes a read-only rights file fail here,
                // before the editor opens. A file that does not exist yet is created by this step.
                PersistenceXMLSaver.SaveConfigToXMLFile(aFileName, config);
            }
            catch (System.UnauthorizedAccessException e)
            {
                // Only UnauthorizedAccessException is turned into this message. Other exceptions
                // pass through unchanged.
                DialogHelper.ShowError("You are not allowed to edit user rights.\nPlease ask your administrator.", "ElvoTra User Rights", e.Message);
                throw new UserRightsNotStartedException();
            }
        }

        private UserRightsManager createUserRightsManager(string aUserRightsFileName)
        {
            // A separate load gives the manager its own instance. The OnSave handler below writes
            // this captured variable, which a Reload sets to the newly loaded object.
            var config = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<AllUserRightsConfig>(aUserRightsFileName);
            var userRightsManager = new UserRightsManager(
                config);

            userRightsManager.VM.UserRightsFolderName = System.IO.Path.GetDirectoryName(aUserRightsFileName);

            // The lambda captures config by reference, so after a reload it saves the newly loaded
            // object, not the first one.
            userRightsManager.OnSave += () => PersistenceXMLSaver.SaveConfigToXMLFile(aUserRightsFileName, config);
            userRightsManager.OnHasUnsavedChangesChanged += () => updateMainWindowTitle();
            userRightsManager.OnReload += () =>
            {
                config = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<AllUserRightsConfig>(aUserRightsFileName);
                // The manager must be given the new object as well, or its edits and the saved
                // config would be two different instances.
                userRightsManager.UpdateConfig(config);
            };
            userRightsManager.OnDeactivate += () => deactivateUserRightsAndShutdown();
            return userRightsManager;
        }

        private static string getUserRightsFileNameOrCreateLocalLinkFileOrThrow()
        {
            try
            {
                // A null result starts first-time activation: the user is asked, and a link file
                // pointing to the local folder is written.
                var result = UserRightsProvider.GetUserRightsFileNameViaLinkFileOrNull();
                if (result == null)
                {
                    var fileNamePathToWriteIntoLinkFile = ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsLocalFolder;
                    createLocalLinkFileAskUserOrThrow(fileNamePathToWriteIntoLinkFile);
                    // The folder and file name are joined with plain concatenation, so the folder
                    // value must already end with a separator for the path to be valid.
                    result = fileNamePathToWriteIntoLinkFile + ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsFileWithoutPath;
                }
                return result;
            }
            catch (Exception e) when (FileExceptionHandler.IsFileException(e))
            {
                DialogHelper.ShowError(e.Message, "ElvoTra Error");
                throw new UserRightsNotStartedException();
            }
        }

        private static void createLocalLinkFileAskUserOrThrow(string aFolderNameToWriteIntoLinkFile)
        {
            var decision = DialogHelper.ShowOKCancel("ElvoTra User Rights are not yet active on this computer."
                + "\n\nAfter activating user rights,"
                + "\nthe administrator must adjust the folder permissions on"
                + "\n\n\"" + aFolderNameToWriteIntoLinkFile + "\""
                + "\n"
                + "\n - All ElvoTra Users have permissions to read/list files on this folder (with inheritance)"
                + "\n - Only ElvoTra User-Right-Admin has permission to write to this folder (with inheritance)"
                + "\n\nReally activate user rights?");

            // A No or Cancel answer throws before anything is created, so the computer stays
            // deactivated.
            if (decision.IsNoOrCancel())
                throw new UserRightsNotStartedException();

            var fileNameToWriteLocalLinkFile = ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsLocalLinkFile;
            try
            {
                // The target folder is created before the link file is written. CreateDirectory
                // does nothing if the folder already exists.
                System.IO.Directory.CreateDirectory(aFolderNameToWriteIntoLinkFile);
                using (var sw = System.IO.File.CreateText(fileNameToWriteLocalLinkFile))
                {
                    // The link file holds only the folder path. The rights file name is added to
                    // it when the path is built.
                    sw.Write(aFolderNameToWriteIntoLinkFile);
                }
            }
            catch (Exception e)
            {
                DialogHelper.ShowError("Could not create local link file\n\"" + fileNameToWriteLocalLinkFile + "\"\n"
                    + "Please make sure you have access to\n\"" + aFolderNameToWriteIntoLinkFile + "\"", "ElvoTra Error", e.ToString());
                throw new UserRightsNotStartedException();
            }
        }

        private static void deactivateUserRightsAndShutdown()
        {
            var fileNameToWriteLocalLinkFile = ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsLocalLinkFile;
            try
            {
                System.IO.File.Delete(fileNameToWriteLocalLinkFile);
            }
            catch (Exception e)
            {
                DialogHelper.ShowError("Could not remove local link file."
                    + "\nMake sure you have write access to \n\"" + fileNameToWriteLocalLinkFile + "\"", "ElvoTra Error", e.ToString());
                // When the delete fails, the method returns without shutting down, and the
                // application keeps running.
                return;
            }
            System.Windows.Application.Current.Shutdown();
        }

        private void updateMainWindowTitle()
        {
            // Reads userRightsManager, so this must not run before that field is assigned.
            mainWindow.Title = getMainWindowTitle(this.userRightsManager.HasUnsavedChanges);
        }

        private static string getMainWindowTitle(bool aHasUnsavedChanges)
        {
            string title = "ElvoTra User Manager";
            if (aHasUnsavedChanges)
                title += " (===CHANGED===)";
            return title;
        }

        public MainVM VM { get; }

        /// <summary>
        /// Thrown only to abort startup after the user has already seen a dialog or a refusal, so
        /// the code that creates Main can tell it apart from other failures.
        /// </summary>
        [Serializable]
        public class UserRightsNotStartedException : Exception
        {
            public UserRightsNotStartedException() { }
            public UserRightsNotStartedException(string message) : base(message) { }
            public UserRightsNotStartedException(string message, Exception innerException) : base(message, innerException) { }
            protected UserRightsNotStartedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }
    }

    /// <summary>
    /// Serves as the window's DataContext. The manager's view model is exposed through it for the
    /// window's bindings.
    /// </summary>
    class MainVM : VMBase
    {
        public UserRightsManagerVM UserRightsManagerVM { get; set; }
    }
}
