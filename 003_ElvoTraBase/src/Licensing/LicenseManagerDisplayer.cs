/*
 * Opens the license manager as a modal dialog, with only one instance open at a time, and builds
 * the LicenseManager it shows. Building it loads licenses into LicenseProvider and loads user
 * rights. It also checks for the ElvoTraControl executable and reads the network interfaces.
 * Finally it wires OnSaveLicenses to write the list and reload LicenseProvider.
 */
using System;
using System.IO;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.UserManagement;

namespace ElvoTra.Base.Licensing
{
    public class LicenseManagerDisplayer
    {
        public static Guid LicenseManagerGuid { get; } = new Guid("FB0CA289-DC9B-4A91-AD19-C8C887E50D70");
        public static string Title { get; } = "ElvoTra License Manager " + ElvoTraApplicationNameAndVersion.ApplicationBuildVersionAndOptionalFlags;

        public static void ShowLicenseManagerModal()
        {
            using (var singleInstanceToken = SingleInstanceToken.CreateOrNullShowAlreadyRunning(LicenseManagerGuid.ToString(), "ElvoTra License Manager"))
            {
                // A null token means another instance holds the same GUID and the already-running
                // notice has been shown. The using block releases the token once the dialog
                // closes.
                if (singleInstanceToken == null)
                {
                    return;
                }

                var manager = CreateLicenseManagerShowFileException();
                if (manager == null)
                {
                    return;
                }

                var view = new LicenseManagerView()
                {
                    DataContext = manager.VM
                };

                DialogHelper.ShowDialog(view, Title, 800, 500);
            }
        }

        /// Shows FileExceptions, but Unauthorized exceptions are not catched --> will be shown in ProgressDisplayer
        public static LicenseManager CreateLicenseManagerShowFileException()
        {
            try
            {
                // Loading here makes LicenseProvider.Licenses current before it is copied into the
                // manager.
                LicenseProvider.LoadLicenses();
            }
            catch (Exception ex)
            {
                // When the handler returns instead of throwing, the caller gets null and opens no
                // dialog.
                FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(ex, "Error accessing license file");
                return null; /// required since IntelliSense not smart enough to see above that the method ends in any case...
            }

            UserRightsProvider.LoadUserRightsAndShowErrorIfNecessary();  /// FileExceptions ARE catched in here
            
            var elvotraControlExeInstalled = File.Exists(ElvoTraDirectories.Instance.ElvoTraControlExeFile);
            var networkInterfaces = NetworkInterfaceInfo.GetAllNetworkInterfaces();

            var aLicenseManager = new LicenseManager(elvotraControlExeInstalled, networkInterfaces, LicenseProvider.Licenses.ToArray());
            aLicenseManager.OnSaveLicenses += () =>
            {
                try
                {
                    LoaderSaver.SaveLicenses(aLicenseManager.Licenses);
                    // Reloading after the save keeps LicenseProvider in step with what was written
                    // and picks up temporary licenses again. A failure is handled here, so the
                    // manager's own list stays as edited.
                    LicenseProvider.LoadLicenses();
                }
                catch (Exception ex)
                {
                    FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(ex, "Error accessing license file");
                }
            };
            return aLicenseManager;
        }
    }
}
