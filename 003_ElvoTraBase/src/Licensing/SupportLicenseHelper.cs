/*
 * Installs or removes support licenses, meaning entries with the ElvoTraControlSupport feature, as
 * one toggle. ToggleSupportLicense reloads the licenses and checks that the support state has not
 * changed since the caller last saw it. It then offers either to remove the installed
 * non-temporary support licenses or to install one from clipboard text after showing that text to
 * the user. Both paths write through saveLicensesIfNoLicenseManagerRunningOrShowDialog, which
 * holds a single-instance token for the License Manager while saving and reloading; on success
 * they reload again with error display.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.Licensing
{
    public class SupportLicenseHelper
    {
        public static void ToggleSupportLicense()
        {
            // The state read before reloading is compared with the state afterwards, so the toggle
            // is skipped when a license was installed or removed elsewhere in the meantime.
            bool preViewState = LicenseProvider.SupportLicenseAvailable;
            try
            {
                LicenseProvider.LoadLicenses();
            }
            catch ( Exception e )
            {
                // FileExceptionHandler either shows the error or rethrows it; when it shows the
                // error, nothing is toggled.
                FileExceptionHandler.HandleAndShowFileExceptionOrRethrow( e, "Error accessing file" );
                return;
            }

            bool postViewState = LicenseProvider.SupportLicenseAvailable;

            if ( preViewState != postViewState )
            {
                DialogHelper.ShowWarning( "Support License was installed/removed meanwhile.", "ElvoTra Warning", null );
                return;
            }

            if ( postViewState )
            {
                uninstallSupportLicenseAskUser();
            }
            else
            {
                installSupportLicenseFromClipboardAskUser();
            }
        }

        private static void installSupportLicenseFromClipboardAskUser()
        {
            string text = System.Windows.Clipboard.GetText();

            // Null, empty or whitespace-only clipboard text stops here with a warning, before any
            // parsing.
            if ( string.IsNullOrWhiteSpace( text ) )
            {
                DialogHelper.ShowWarning( "Windows Clipboard must contain a ElvoTra Support License Text", "ElvoTra Warning", null );
                return;
            }

            // Only the first 1000 characters are shown, wrapped at width 80, so a 5000-character
            // text previews just its start, yet the full text is what gets parsed below.
            string info = "============================\n" + StringHelper.WrapString( text.Substring( 0, Math.Min( text.Length, 1000 ) ), 80, "\n" ) + "\n============================";
            bool cancelled = DialogHelper.ShowOKCancel( "Clipboard Content:\n\n" + info + "\n\nTry to install support License?", "ElvoTra Question", ElvoTraDialogIcon.Question, null, null ).IsNoOrCancel();

            if ( cancelled )
            {
                return;
            }

            try
            {
                // Parsing uses the current network interfaces; text that fails to decrypt raises
                // DecryptException, caught below, while any other exception propagates.
                var newEntry = LicenseEntry.Create( text, NetworkInterfaceInfo.GetAllNetworkInterfaces(), null );
                // An entry is accepted only if it has the support feature and is also valid and
                // not disabled.
                if ( newEntry.HasFeature( LicenseFeature.ElvoTraControlSupport ) )
                {
                    if ( newEntry.IsValidAndNotDisabled )
                    {
                        installSupportLicense( newEntry );
                    }
                    else
                    {
                        DialogHelper.ShowWarning( "This Support License is no longer valid.", "ElvoTra Warning", null );
                    }
                }
                else
                {
                    DialogHelper.ShowWarning( "This is not a ElvoTra Support License. Only Support Licenses allowed.", "ElvoTra Warning", null );
                }
            }
            catch ( SimpleCrypting.DecryptException dex )
            {
                DialogHelper.ShowWarning( "Wrong License Text found in Windows Clipboard. Must be a valid ElvoTra License Text Block", "ElvoTra Warning", dex.Message );
            }
        }

        private static void installSupportLicense( LicenseEntry aEntryToInstall )
        {
            // The new entry is appended to a copy of the loaded list, so the save writes every
            // existing license plus the new one.
            var newEntries = LicenseProvider.Licenses.ToList();
            newEntries.Add( aEntryToInstall );
            if ( saveLicensesIfNoLicenseManagerRunningOrShowDialog( newEntries ) )
            {
                // The clipboard is cleared only after the save and reload succeeded.
                ClipboardHelper.SetTextOrShowException( "" );
                LicenseProvider.LoadLicensesAndShowErrorIfNecessary();
            }
        }

        private static void uninstallSupportLicenseAskUser()
        {
            var licensesToRemove = LicenseProvider.Licenses.Where( x => x.HasFeature( LicenseFeature.ElvoTraControlSupport ) ).ToList();
            if ( licensesToRemove.Any() )
            {
                // Temporary support licenses cannot be removed here; if every support license is
                // temporary, the user is pointed to the license directories instead.
                var removableLicenses = licensesToRemove.Where( x => !x.IsTemporary ).ToList();

                if ( removableLicenses.Any() )
                {
                    bool cancelled = DialogHelper.ShowOKCancel( "Remove all installed support licenses?", "ElvoTra Question", ElvoTraDialogIcon.Question, null, null ).IsNoOrCancel();
                    if ( cancelled )
                    {
                        return;
                    }

                    // Except takes the removable entries out of the loaded list, so other licenses
                    // and temporary support licenses are saved back unchanged.
                    if ( saveLicensesIfNoLicenseManagerRunningOrShowDialog( LicenseProvider.Licenses.Except( removableLicenses ).ToList() ) )
                    {
                        LicenseProvider.LoadLicensesAndShowErrorIfNecessary();
                    }
                }
                else
                {
                    DialogHelper.ShowWarning( "Can't remove temporary licenses.\n\nPlease check \"ElvoTraLicenses\" directories on all drives and USB Sticks", "ElvoTra Warning", null );
                }
            }
            else
            {
                DialogHelper.ShowWarning( "No Support Licenses installed.", "ElvoTra Warning", null );
            }
        }

        /// <summary>
        /// Returns true only when the token was obtained and both the save and the reload
        /// succeeded. When CreateOrNullShowAlreadyRunning returns null, nothing is saved and false
        /// is returned. The using block releases the token once the save finishes.
        /// </summary>
        private static bool saveLicensesIfNoLicenseManagerRunningOrShowDialog( IEnumerable<LicenseEntry> aEntries )
        {
            using ( var loaderInstance = SingleInstanceToken.CreateOrNullShowAlreadyRunning( LicenseManagerDisplayer.LicenseManagerGuid.ToString(), "ElvoTra License Manager" ) )
            {
                if ( loaderInstance == null )
                {
                    return false;
                }

                try
                {
                    LoaderSaver.SaveLicenses( aEntries );
                    // Reloading while the token is still held keeps the in-memory list matching
                    // the file just written.
                    LicenseProvider.LoadLicenses();
                }
                catch ( Exception e )
                {
                    FileExceptionHandler.HandleAndShowFileExceptionOrRethrow( e, "Error accessing license file" );
                    return false;
                }

                return true;
            }
        }
    }
}
