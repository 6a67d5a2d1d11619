/*
 * Bindable state for the license manager dialog: the entry list, the selection, the pasted license
 * text, the three commands and the request view model.
 */
using System.Collections.Generic;

namespace ElvoTra.Base.Licensing
{
    public class LicenseManagerVM : VMBase
    {
        private LicenseEntryVM selectedLicense;
        private string licenseTextToInstall;
        private List<LicenseEntryVM> licenses = new List<LicenseEntryVM>();

        /// <summary>
        /// Setters raise a change only when the value differs. Licenses is compared by reference,
        /// so a changed list must be a new list object to notify.
        /// </summary>
        public LicenseEntryVM SelectedLicense { get { return selectedLicense; } set { if (selectedLicense != value) { selectedLicense = value; PropChanged(nameof(SelectedLicense)); } } }
        public List<LicenseEntryVM> Licenses { get { return licenses; } set { if (licenses != value) { licenses = value; PropChanged(nameof(Licenses)); } } }
        public string LicenseTextToInstall { get { return licenseTextToInstall; } set { if (licenseTextToInstall != value) { licenseTextToInstall = value; PropChanged(nameof(LicenseTextToInstall)); } } }
        
        public ActionCommand InstallLicenseCommand { get; set; }
        public ActionCommand InstallTemporaryLicenseCommand { get; set; }
        public ActionCommand DeleteLicenseCommand { get; set; }

        public RequestVM RequestVM{ get; set; }
    }
}
