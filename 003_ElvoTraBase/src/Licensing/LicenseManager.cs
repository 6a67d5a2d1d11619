/*
 * Holds the editable license list behind the license manager dialog. The constructor builds a
 * request object and a view model, then loads the given entries. Each install, temporary
 * activation or delete copies Licenses, changes the copy and passes it to updateLicenses.
 * updateLicenses sorts the list, rewires the disabled-change handlers, and refreshes the view
 * model and the request. saveLicenses then raises OnSaveLicenses so a subscriber can persist the
 * list. Toggling an entry's disabled state skips the rebuild; it only refreshes the request and
 * saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base.UserManagement;

namespace ElvoTra.Base.Licensing
{
    public class LicenseManager
    {
        private readonly bool elvotraControlExeInstalled;
        private readonly IEnumerable<NetworkInterfaceInfo> networkInterfaces;

        public IReadOnlyList<LicenseEntry> Licenses { get; private set; } = new List<LicenseEntry>();
        public event Action OnSaveLicenses;

        public LicenseManager(bool aElvoTraControlExeInstalled, IEnumerable<NetworkInterfaceInfo> aNetworkInterfaces, params LicenseEntry[] aLicenses)
        {
            elvotraControlExeInstalled = aElvoTraControlExeInstalled;
            networkInterfaces = aNetworkInterfaces;

            // The order matters: request must exist before createVM, which takes request.VM, and
            // VM must exist before updateLicenses, which writes to both.
            request = new Request(networkInterfaces);
            VM = createVM(request.VM);
            updateLicenses(aLicenses);
        }

        public LicenseManagerVM VM { get; }
        private readonly Request request;

        /// <summary>
        /// Every command needs UserRight.InstallDeleteLicenses. The temporary-install command is
        /// also available only when the selected entry is temporary-installable, and delete only
        /// when a non-temporary entry is selected, so this command never removes temporary entries.
        /// </summary>
        private LicenseManagerVM createVM(RequestVM aRequestVM)
        {
            var aVM = new LicenseManagerVM();
            aVM.InstallLicenseCommand = new ActionCommand(() => installLicenseFromTextbox(), UserRight.InstallDeleteLicenses);
            aVM.InstallTemporaryLicenseCommand = new ActionCommand(() => installTemporaryLicense(), () => aVM.SelectedLicense != null && aVM.SelectedLicense.IsTemporaryInstallable, UserRight.InstallDeleteLicenses);
            aVM.DeleteLicenseCommand = new ActionCommand(() => deleteSelectedLicense(), () => aVM.SelectedLicense != null && !aVM.SelectedLicense.IsTemporary, UserRight.InstallDeleteLicenses);
            aVM.RequestVM = aRequestVM;
            return aVM;
        }

        private void updateLicenses(IEnumerable<LicenseEntry> aAllLicenses)
        {
            // Licenses starts as an empty list, so the first call unsubscribes nothing. Later
            // calls detach the old entries first, so entries dropped from the list no longer
            // trigger saves.
            if (Licenses != null)
            {
                Licenses.ForEach(x => x.VM.OnIsDisabledChanged -= licenseEntryVM_OnIsDisabledChanged);
            }

            aAllLicenses = getSortedLicenses(aAllLicenses);

            Licenses = aAllLicenses.ToList().AsReadOnly();
            Licenses.ForEach(x => x.VM.OnIsDisabledChanged += licenseEntryVM_OnIsDisabledChanged);

            // The selection setter raises a change only when the value differs. Clearing it before
            // selecting the first entry makes it notify even when the same entry stays selected.
            VM.SelectedLicense = null;
            VM.Licenses = Licenses.Select(x => x.VM).ToList();
            VM.SelectedLicense = VM.Licenses.FirstOrNull();

            request.UpdateLicenses(Licenses);
        }

        /// <summary>
        /// Only an entry's disabled state changed, so the list order and selection are kept; the
        /// request is refreshed with the same list and then persisted.
        /// </summary>
        private void licenseEntryVM_OnIsDisabledChanged()
        {
            request.UpdateLicenses(Licenses);
            saveLicenses();
        }

        /// <summary>
        /// Order: ElvoTraControl, then ElvoTraProject, then ElvoTraProjectPlus, then other saved
        /// licenses, with temporary ones last. A license holding several of these features is added
        /// more than once, and Distinct keeps only its first, highest place.
        /// </summary>
        private static IEnumerable<LicenseEntry> getSortedLicenses(IEnumerable<LicenseEntry> aAllLicenses)
        {
            // This list is materialized once, and the three deferred feature queries below each
            // re-scan the snapshot. Except also drops duplicates, so others holds each remaining
            // entry once.
            var nonTemporaryAllLicenses = aAllLicenses.Where(x => !x.IsTemporary).ToList();
            var elvotraControl = nonTemporaryAllLicenses.Where(x => x.HasFeature(LicenseFeature.ElvoTraControl));
            var elvotraProject = nonTemporaryAllLicenses.Where(x => x.HasFeature(LicenseFeature.ElvoTraProject));
            var elvotraProjectPlus = nonTemporaryAllLicenses.Where(x => x.HasFeature(LicenseFeature.ElvoTraProjectPlus));
            var others = nonTemporaryAllLicenses.Except(elvotraControl).Except(elvotraProject).Except(elvotraProjectPlus);

            var temporaryAllLicenses = aAllLicenses.Where(x => x.IsTemporary).ToList();

            var resultList = new List<LicenseEntry>();
            resultList.AddRange(elvotraControl);
            resultList.AddRange(elvotraProject);
            resultList.AddRange(elvotraProjectPlus);
            resultList.AddRange(others);
            resultList.AddRange(temporaryAllLicenses);

            return resultList.Distinct().ToList();
        }

        void installLicenseFromTextbox()
        {
            if (String.IsNullOrWhiteSpace(VM.LicenseTextToInstall))
            {
                DialogHelper.ShowInformation("Please paste your license text block into the text box above", "ElvoTra Information");
                return;
            }

            // The helper shows its own error and returns null when the text can't be installed.
            // The text box is cleared only after success, so rejected text stays there for
            // editing.
            var newLicenseEntry = LicenseInstallHelper.CreateNewLicenseEntryToInstallOrShowErrorAndGetNull(VM.LicenseTextToInstall, Licenses, networkInterfaces, elvotraControlExeInstalled);
            if (newLicenseEntry == null) return;

            var licenses = Licenses.ToList();
            licenses.Add(newLicenseEntry);
            updateLicenses(licenses);
            saveLicenses();
            DialogHelper.ShowInformation("Successfully installed license \"" + newLicenseEntry.License.Caption + "\"", "ElvoTra Information");
            VM.LicenseTextToInstall = null;
        }

        void installTemporaryLicense()
        {
            // Single throws unless exactly one entry owns the selected view model. The temporary
            // entry is reinstalled from its own encrypted text and then replaced by the new entry
            // rather than kept beside it.
            var licenseToActivate = Licenses.Single(x => x.VM == VM.SelectedLicense);
            var newLicenseEntry = LicenseInstallHelper.CreateNewLicenseEntryToInstallOrShowErrorAndGetNull(licenseToActivate.License.EncryptedBase32Text, Licenses, networkInterfaces, elvotraControlExeInstalled);
            if (newLicenseEntry == null) return;

            var licenses = Licenses.ToList();
            licenses.Remove(licenseToActivate);
            licenses.Add(newLicenseEntry);
            updateLicenses(licenses);
            saveLicenses();
            DialogHelper.ShowInformation("Successfully installed license \"" + newLicenseEntry.License.Caption + "\"", "ElvoTra Information");
        }

        void deleteSelectedLicense()
        {
            var licenseToDelete = Licenses.Single(x => x.VM == VM.SelectedLicense);
            // Cancelling leaves the list unchanged and saves nothing.
            if (DialogHelper.ShowOKCancel("Really delete the license \"" + licenseToDelete.License.Caption + "\" ?", "ElvoTra Question", ElvoTraDialogIcon.Question).IsNoOrCancel()) return;

            var newLicenses = Licenses.ToList();
            newLicenses.Remove(licenseToDelete);

            updateLicenses(newLicenses);
            saveLicenses();
        }

        /// <summary>
        /// With no subscriber nothing is persisted; LicenseManagerDisplayer subscribes to write the
        /// list and reload LicenseProvider.
        /// </summary>
        void saveLicenses()
        {
            OnSaveLicenses?.Invoke();
        }
    }
}
