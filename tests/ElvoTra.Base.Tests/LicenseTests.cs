using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ElvoTra.Base.Licensing;
using ElvoTra.Base.Persistence;
using Xunit;

namespace ElvoTra.Base.Tests
{
    /// <summary>
    /// Licences behind the real check: no licence is installed on the test machine, and the only
    /// licence text used here is one that the check refuses (expired and bound to another adapter).
    /// </summary>
    public class LicenseTests
    {
        private static readonly NetworkInterfaceInfo[] testComputer = { new NetworkInterfaceInfo("0A:1B:2C:3D:4E:5F", "Test Adapter") };

        private static string createExpiredForeignBoundLicenseText()
        {
            var text = LicenseTextCreator.Create("Refused Test License", 4711, 815, null, new DateTime(2020, 1, 31), null, null, "Mac",
                new[] { nameof(LicenseFeature.UserManagement) }, new[] { "00:00:00:00:00:01" });
            return SimpleCrypting.EncryptString(SimpleCrypting.ElvoTraKey_LicenseInfo, text);
        }

        [Fact]
        public void LoadLicenses_NoLicenseInstalled_NoFeatureIsValid()
        {
            LicenseProvider.LoadLicenses();

            Assert.False(LicenseProvider.HasValidFeature(LicenseFeature.SpectroscopyBase));
            Assert.False(LicenseProvider.HasValidFeature(LicenseFeature.ParticleAnalysis));
            Assert.False(LicenseProvider.HasValidFeature(LicenseFeature.UserManagement));
        }

        [Fact]
        public void LicenseChecks_RejectUndecodableText_RefuseExpiredAndForeignBoundLicense()
        {
            Assert.Throws<SimpleCrypting.DecryptException>(() => LicenseEntry.Create("THIS IS NO LICENSE TEXT", testComputer));

            var entry = LicenseEntry.Create(createExpiredForeignBoundLicenseText(), testComputer);
            Assert.True(entry.License.IsExpired);
            Assert.True(entry.License.IsWrongComputer);
            Assert.False(entry.IsValidAndNotDisabled);
            Assert.False(new[] { entry }.HasValidFeature(LicenseFeature.UserManagement));

            // The binding matches an adapter of this computer without regard to case.
            Assert.True(LicenseBindingChecker.IsCorrectComputer(new LicenseRawContent("Binding=MAC\nMac0=0a:1b:2c:3d:4e:5f"), testComputer));
            Assert.False(LicenseBindingChecker.IsCorrectComputer(new LicenseRawContent("Binding=\nMac0=0A:1B:2C:3D:4E:5F"), testComputer));
        }

        /// <summary>
        /// Installing, installing temporarily and deleting as the license manager's commands do
        /// it, below the manager: LicenseManager can't be built under Mono, because the Request it
        /// creates holds a WindowOpenInfo, whose OwnerOrNull is a System.Windows.Window
        /// (PresentationFramework).
        /// </summary>
        [Fact]
        public void InstallChecksAndLicenseFile_RefuseInvalidLicense_DeleteRemovesIt()
        {
            LicenseProvider.LoadLicenses();
            var installed = LicenseProvider.Licenses.Where(x => !x.IsTemporary).ToList();
            var text = createExpiredForeignBoundLicenseText();

            // Both install commands hand the text to this check and install nothing on null.
            LicenseEntry toInstall = null;
            DialogUnitTester.Run(() => toInstall = LicenseInstallHelper.CreateNewLicenseEntryToInstallOrShowErrorAndGetNull(text, installed, testComputer, false),
                new ElvoTraDialogUnitTestSettings<string>(ElvoTraDialogResult.Cancel, message => Assert.Contains("This License is not valid", message)));
            Assert.Null(toInstall);
            // The temporary install command is enabled only for an installable temporary licence.
            Assert.False(LicenseEntry.Create(text, testComputer, TemporaryLicenseMode.Installable).VM.IsTemporaryInstallable);

            var licenseFile = ElvoTraDirectories.Instance.ElvoTraSuiteLicenseFile;
            var fileBefore = File.ReadAllText(licenseFile);
            try
            {
                // The list as the manager saves it after an install, then after deleting.
                LoaderSaver.SaveLicenses(installed.Concat(new[] { LicenseEntry.Create(text, testComputer) }));
                LicenseProvider.LoadLicenses();
                var loaded = LicenseProvider.Licenses.Single(x => x.License.LicenseID == "4711");
                Assert.Equal(DateTime.Today, loaded.License.InstallDate);
                Assert.False(LicenseProvider.HasValidFeature(LicenseFeature.UserManagement));

                LoaderSaver.SaveLicenses(LicenseProvider.Licenses.Where(x => x != loaded));
                LicenseProvider.LoadLicenses();
                Assert.DoesNotContain(LicenseProvider.Licenses, x => x.License.LicenseID == "4711");
            }
            finally
            {
                File.WriteAllText(licenseFile, fileBefore);
            }
        }

        [Fact]
        public void CreateRequest_HoldsUserDataAndMacAddressesOfThisComputer()
        {
            var networkInterfaces = NetworkInterfaceInfo.GetAllNetworkInterfaces();
            var userInfo = new RequestUserInfo("Jane Doe", "Example University", "Physics", "Ulm", "Germany", "Thesis", RequestedSoftwareKind.ElvoTraProject);

            var request = RequestCreator.CreateRequest(new License[0], userInfo, networkInterfaces);

            Assert.StartsWith("Dear Sir or Madam,\n\nplease send me a License Key for ElvoTra Project.\n", request);
            Assert.Contains("Service ID: \nLicense ID: \n", request);
            Assert.Contains("Full Name: Jane Doe\nCompany / University: Example University\nDepartment: Physics\nCity: Ulm\nCountry: Germany\nReason: Thesis\nRequested Software: ElvoTra Project\n", request);

            var block = request.Split(new[] { "*RequestBlockStart*\n", "\n*RequestBlockEnd*" }, StringSplitOptions.None)[1];
            Assert.All(block.Split('\n'), x => Assert.InRange(x.Length, 1, 40));
            var key = (ulong)typeof(RequestCreator).GetField("RequestEncryptionKeyPlaceholder", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var content = SimpleCrypting.DecryptString(key, Base32Encoding.CreateCleanBase32Code(block));
            Assert.Contains("RequestFullName=Jane Doe\n", content);
            Assert.EndsWith("RequestSoftware=ElvoTraProject", content);
            for (var i = 0; i < networkInterfaces.Count; i++)
                Assert.Contains("Mac" + i + "=" + networkInterfaces[i].MacAddress + "\n", content);
        }
    }
}
