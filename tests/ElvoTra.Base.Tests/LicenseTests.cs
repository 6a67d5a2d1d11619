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
        /// <summary>
        /// A made-up adapter, so the binding checks do not depend on this machine's hardware.
        /// </summary>
        private static readonly NetworkInterfaceInfo[] testComputer = { new NetworkInterfaceInfo("0A:1B:2C:3D:4E:5F", "Test Adapter") };

        private static string createExpiredForeignBoundLicenseText()
        {
            // Expired, and bound by Mac to an address that testComputer does not have.
            var text = LicenseTextCreator.Create("Refused Test License", 4711, 815, null, new DateTime(2020, 1, 31), null, null, "Mac",
                new[] { nameof(LicenseFeature.UserManagement) }, new[] { "00:00:00:00:00:01" });
            // LicenseEntry.Create takes the text in this encrypted form.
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
            // Text that does not decrypt throws instead of giving an invalid entry.
            Assert.Throws<SimpleCrypting.DecryptException>(() => LicenseEntry.Create("THIS IS NO LICENSE TEXT", testComputer));

            var entry = LicenseEntry.Create(createExpiredForeignBoundLicenseText(), testComputer);
            Assert.True(entry.License.IsExpired);
            Assert.True(entry.License.IsWrongComputer);
            Assert.False(entry.IsValidAndNotDisabled);
            Assert.False(new[] { entry }.HasValidFeature(LicenseFeature.UserManagement));

            // The binding matches an adapter of this computer without regard to case.
            Assert.True(LicenseBindingChecker.IsCorrectComputer(new LicenseRawContent("Binding=MAC\nMac0=0a:1b:2c:3d:4e:5f"), testComputer));
            // An empty Binding never matches, even when the address is the adapter's own.
            Assert.False(LicenseBindingChecker.IsCorrectComputer(new LicenseRawContent("Binding=\nMac0=0A:1B:2C:3D:4E:5F"), testComputer));
        }

        /// <summary>
        /// Saved and loaded again after each change, as the licence manager's displayer does it.
        /// </summary>
        private static LicenseManager createWiredManager(LicenseEntry[] aLicenses)
        {
            var manager = new LicenseManager(false, testComputer, aLicenses);
            manager.OnSaveLicenses += () =>
            {
                // Reloaded, so LicenseProvider sees what the manager has just saved.
                LoaderSaver.SaveLicenses(manager.Licenses);
                LicenseProvider.LoadLicenses();
            };
            return manager;
        }

        [Fact]
        public void LicenseManagerCommands_RefuseInvalidLicense_DeleteRemovesIt()
        {
            // The real licence file is changed here; its old content is written back in finally,
            // or the file is removed if there was none.
            var licenseFile = ElvoTraDirectories.Instance.ElvoTraSuiteLicenseFile;
            var fileBefore = File.Exists(licenseFile) ? File.ReadAllText(licenseFile) : null;
            var text = createExpiredForeignBoundLicenseText();
            LicenseProvider.LoadLicenses();
            var manager = createWiredManager(LicenseProvider.Licenses.ToArray());
            try
            {
                var count = manager.Licenses.Count;
                manager.VM.LicenseTextToInstall = text;
                // Installing the refused licence shows the message and leaves both the list and
                // the entered text unchanged.
                DialogUnitTester.Run(() => manager.VM.InstallLicenseCommand.Execute(null),
                    new ElvoTraDialogUnitTestSettings<string>(ElvoTraDialogResult.Cancel, message => Assert.Contains("This License is not valid", message)));
                Assert.Equal(count, manager.Licenses.Count);
                Assert.Equal(text, manager.VM.LicenseTextToInstall);

                // A licence file that holds the refused licence: the manager deletes it from there.
                LoaderSaver.SaveLicenses(LicenseProvider.Licenses.Concat(new[] { LicenseEntry.Create(text, testComputer) }));
                LicenseProvider.LoadLicenses();
                Assert.Contains(LicenseProvider.Licenses, x => x.License.LicenseID == "4711");
                // A new manager is built from the reloaded list, so it holds the refused licence.
                manager = createWiredManager(LicenseProvider.Licenses.ToArray());
                manager.VM.SelectedLicense = manager.Licenses.Single(x => x.License.LicenseID == "4711").VM;
                Assert.False(manager.VM.InstallTemporaryLicenseCommand.CanExecute(null));
                DialogUnitTester.Run(() => manager.VM.DeleteLicenseCommand.Execute(null),
                    new ElvoTraDialogUnitTestSettings<string>(ElvoTraDialogResult.OK, message => Assert.Contains("Really delete", message)));
                // After the delete the count is back to what it was before the refused licence was
                // added.
                Assert.Equal(count, manager.Licenses.Count);
                Assert.DoesNotContain(LicenseProvider.Licenses, x => x.License.LicenseID == "4711");
                Assert.False(LicenseProvider.HasValidFeature(LicenseFeature.UserManagement));
            }
            finally
            {
                if (fileBefore == null)
                    File.Delete(licenseFile);
                else
                    File.WriteAllText(licenseFile, fileBefore);
            }
        }

        [Fact]
        public void CreateRequest_HoldsUserDataAndMacAddressesOfThisComputer()
        {
            var networkInterfaces = NetworkInterfaceInfo.GetAllNetworkInterfaces();
            var userInfo = new RequestUserInfo("Jane Doe", "Example University", "Physics", "Ulm", "Germany", "Thesis", RequestedSoftwareKind.ElvoTraProject);

            // With no licences passed, Service ID and License ID stay empty.
            var request = RequestCreator.CreateRequest(new License[0], userInfo, networkInterfaces);

            Assert.StartsWith("Dear Sir or Madam,\n\nplease send me a License Key for ElvoTra Project.\n", request);
            Assert.Contains("Service ID: \nLicense ID: \n", request);
            Assert.Contains("Full Name: Jane Doe\nCompany / University: Example University\nDepartment: Physics\nCity: Ulm\nCountry: Germany\nReason: Thesis\nRequested Software: ElvoTra Project\n", request);

            // Element [1] is the text between the start and end markers.
            var block = request.Split(new[] { "*RequestBlockStart*\n", "\n*RequestBlockEnd*" }, StringSplitOptions.None)[1];
            Assert.All(block.Split('\n'), x => Assert.InRange(x.Length, 1, 40));
            // The key is read by reflection from the private static field, so the test keeps
            // working if the key changes.
            var key = (ulong)typeof(RequestCreator).GetField("RequestEncryptionKeyPlaceholder", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var content = SimpleCrypting.DecryptString(key, Base32Encoding.CreateCleanBase32Code(block));
            Assert.Contains("RequestFullName=Jane Doe\n", content);
            Assert.EndsWith("RequestSoftware=ElvoTraProject", content);
            // Adapters are numbered Mac0, Mac1 and so on, in the order GetAllNetworkInterfaces
            // returns them.
            for (var i = 0; i < networkInterfaces.Count; i++)
                Assert.Contains("Mac" + i + "=" + networkInterfaces[i].MacAddress + "\n", content);
        }
    }
}
