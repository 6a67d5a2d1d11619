/*
 * Drives private static steps of SupportZIPFile in the CreateSupportZipApp assembly by reflection
 * and checks the ZIP files they write into a per-test temp folder. The constructor builds a
 * Configs folder with one file and one empty subfolder, records the installed non-temporary
 * licences and saves them together with one extra licence; Dispose saves the recorded licences
 * back and deletes the folder. The tests check entry names and contents, the licence information
 * and request, the choice of calibration reports, and the file-version list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.Base.Licensing;
using ElvoTra.Base.Persistence;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectroscopyClient.SpectrographCalibration;
using ElvoTra.Base.Tests;
using Xunit;

namespace MiviDex.Tests
{
    /// <summary>
    /// The support ZIP's steps as SupportZIPFile.createZIPFile runs them inside its progress window
    /// (the window and the option dialogs are WPF, which Mono cannot load). A licence that the
    /// check refuses (expired, bound to another adapter) stands in the licence file meanwhile.
    /// </summary>
    public class SupportZIPTests : IDisposable
    {
        /// <summary>
        /// Loaded once by name; every type and method below is looked up in it.
        /// </summary>
        private static readonly Assembly app = Assembly.Load("ElvoTra.CreateSupportZipApp");
        /// <summary>
        /// The trailing slash lets paths be built by concatenation, and lets the test strip the
        /// folder from entry names.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
        private readonly List<LicenseEntry> installedBefore;

        public SupportZIPTests()
        {
            Directory.CreateDirectory(dir + "Configs/Sub");
            File.WriteAllText(dir + "Configs/Sub/a.xml", "<a/>");
            Directory.CreateDirectory(dir + "Configs/Empty");
            LicenseProvider.LoadLicenses();
            // Only the non-temporary licences are kept, and those are what Dispose writes back.
            installedBefore = LicenseProvider.Licenses.Where(x => !x.IsTemporary).ToList();
            // Its licence ID 4712, service ID 816 and system ID SYS-77 are what the licence
            // information test later looks for.
            var text = LicenseTextCreator.Create("Refused Support License", 4712, 816, null, new DateTime(2020, 1, 31), "SYS-77", null, "Mac",
                new[] { nameof(LicenseFeature.SpectroscopyBase) }, new[] { "00:00:00:00:00:01" });
            // Encrypted with the licence-info key and made into an entry against this machine's
            // network interfaces, then saved after the recorded licences.
            var entry = LicenseEntry.Create(SimpleCrypting.EncryptString(SimpleCrypting.ElvoTraKey_LicenseInfo, text), NetworkInterfaceInfo.GetAllNetworkInterfaces());
            LoaderSaver.SaveLicenses(installedBefore.Concat(new[] { entry }));
        }

        public void Dispose()
        {
            LoaderSaver.SaveLicenses(installedBefore);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Looks up a non-public static method of SupportZIPFile by name and invokes it; anything
        /// the method throws comes back wrapped in a TargetInvocationException.
        /// </summary>
        private static object call(string aMethod, params object[] aArgs)
            => app.GetType("MiviDex.SupportZIPFile").GetMethod(aMethod, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, aArgs);

        [Fact]
        public void ChosenEntriesAreWrittenAndFailingPartsAreListed()
        {
            var copyInfo = Activator.CreateInstance(app.GetType("MiviDex.CopyInfo"), "Configs", "Configs", dir + "Configs/");
            // A CopyInfoWithFiles around the Configs CopyInfo, listing the one file and the empty
            // folder.
            var withFiles = Activator.CreateInstance(app.GetType("MiviDex.CopyInfoWithFiles"), copyInfo, 4L, new[] { dir + "Configs/Sub/a.xml" }, new[] { dir + "Configs/Empty" });
            // The method takes an array of the exact CopyInfoWithFiles type, so a typed array is
            // made through Array.CreateInstance.
            var copyInfos = Array.CreateInstance(withFiles.GetType(), 1);
            copyInfos.SetValue(withFiles, 0);
            var errors = new List<string>();
            var progress = new SilentProgress();
            using (var zip = ZipFile.Open(dir + "support.zip", ZipArchiveMode.Create))
            {
                // Called in the order SupportZIPFile.createZIPFile runs them; failing steps add to
                // errors and the ZIP goes on.
                call("addConfigAndLogFilesToZIPFile", progress, copyInfos, errors, zip);
                call("addElvoTraSuiteVersionToZIP", zip);
                call("addFileVersionsToZIPFile", progress, errors, zip);
                call("addComputerInfosToZIPFile", progress, errors, zip);
                call("addWindowsEventLogToZIPFile", progress, errors, zip);
                call("addGratingReportsToZIPFile", progress, errors, zip);
                call("addLicenseInfoToZIPFile", progress.MainText, errors, zip);
                call("addLicenseRequestToZIPFile", errors, zip);
            }

            using (var zip = ZipFile.OpenRead(dir + "support.zip"))
            {
                // Exact entry names in the order written, with the temp folder removed; computer
                // information writes no entry here.
                Assert.Equal(new[] { @"Configs\Empty\", @"Configs\Sub/a.xml", @"SystemInformation\ElvoTraSuiteVersion.txt", @"SystemInformation\FileVersions.txt",
                    @"Log Files\Windows Events\System.witeclog", @"Log Files\Windows Events\Application.witeclog",
                    @"SystemInformation\LicenseInfos.txt", @"SystemInformation\PlusRequest.txt" }, zip.Entries.Select(x => x.FullName.Replace(dir, "")));
                // The copied config file keeps its contents.
                Assert.Equal("<a/>", read(zip, @"Configs\Sub/a.xml"));
            }
            // WMI and the computer information's error dialogs need Windows; the ZIP goes on without them.
            Assert.StartsWith("Computer Infos: ", Assert.Single(errors));
        }

        [Fact]
        public void LicenseInformationAndRequestOfTheInstalledLicenses()
        {
            // The helper returns the name of the file it wrote; the backreference \1 requires all
            // three lines to carry the same licence number.
            var info = File.ReadAllText((string)app.GetType("MiviDex.LicenseInfoHelper").GetMethod("CreateElvoTraLicenseInformationFileAndGetFileNameOrNull").Invoke(null, null));
            Assert.Matches(@"License (\d+) - LicenseID: 4712\r\nLicense \1 - ServiceID: 816\r\nLicense \1 - SystemID: SYS-77\r\n", info);
            string request;
            // Update mode lets the entry just written be read back from the same open archive.
            using (var zip = ZipFile.Open(dir + "request.zip", ZipArchiveMode.Update))
            {
                call("addLicenseRequestToZIPFile", new List<string>(), zip);
                request = read(zip, @"SystemInformation\PlusRequest.txt");
            }

            // The request is the one RequestCreator makes for the installed licences; its block
            // starts with random bytes, so the decrypted contents are compared.
            var expected = RequestCreator.CreateRequest(LicenseProvider.Licenses.Select(x => x.License), new RequestUserInfo("System License", null, null, null, null, null, RequestedSoftwareKind.Desktop), NetworkInterfaceInfo.GetAllNetworkInterfaces());
            // The part before the block is compared as text, the block after decrypting; the
            // system ID also appears in the plain part.
            Assert.Equal(split(expected)[0], split(request)[0]);
            Assert.Contains("System ID: SYS-77\n", request);
            Assert.Equal(decrypt(split(expected)[1]), decrypt(split(request)[1]));

            // Without a licence there is neither information nor request.
            LoaderSaver.SaveLicenses(new LicenseEntry[0]);
            Assert.Null(app.GetType("MiviDex.LicenseInfoHelper").GetMethod("CreateElvoTraLicenseInformationFileAndGetFileNameOrNull").Invoke(null, null));
            using (var zip = ZipFile.Open(dir + "none.zip", ZipArchiveMode.Create))
                call("addLicenseRequestToZIPFile", new List<string>(), zip);
            using (var zip = ZipFile.OpenRead(dir + "none.zip"))
                Assert.Empty(zip.Entries);
        }

        [Fact]
        public void TheNewestCalibrationOfEachGratingGoesIn()
        {
            // A new spectrograph name keeps calibrations saved by earlier runs out of the
            // comparison.
            var spectrograph = "Spec " + Guid.NewGuid();
            // Saves a calibration for the given grating, dated on the given day, and returns the
            // file name hash of the entry it added last.
            Func<int, int, string> save = (aGrating, aDay) =>
            {
                var config = new CalibrationDataConfig(new CalibrationIdentifierConfig(spectrograph, "CCD1", aGrating, 600), "Camera", "Fixed785", "Fixed", "G600", null) { Type = CalibrationType.Calibration };
                config.DateTimeConfig.DateTime = new DateTime(2026, 1, aDay);
                CalibrationDataLoaderSaver.AddCalibrationAndSave(config);
                return CalibrationDataLoaderSaver.LoadAllEntries().Entries.Last().FileNameHash;
            };
            // Grating 1 gets an older and a newer calibration and grating 2 one; only the newest
            // of each grating must go in.
            var older = save(1, 1);
            var newest = new[] { save(1, 2), save(2, 1) };
            // The step writes reports only while this static user option is selected, so it is set
            // for the call and cleared after.
            var option = (UserOptionBoolVM)app.GetType("MiviDex.SupportZIPFile").GetField("gratingReportsUserOption", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            option.IsSelected = true;
            var errors = new List<string>();
            using (var zip = ZipFile.Open(dir + "support.zip", ZipArchiveMode.Create))
                call("addGratingReportsToZIPFile", new SilentProgress(), errors, zip);
            option.IsSelected = false;

            Assert.Empty(errors);
            using (var zip = ZipFile.OpenRead(dir + "support.zip"))
            using (var reports = new ZipArchive(Assert.Single(zip.Entries).Open()))
            {
                var names = reports.Entries.Select(x => x.Name).ToList();
                // The older calibration is still stored; it is only left out of the reports.
                Assert.Contains(older, CalibrationDataLoaderSaver.LoadAllEntries().Entries.Select(x => x.FileNameHash));
                Assert.DoesNotContain(older, names);
                Assert.All(newest, x => Assert.Contains(x, names));
            }
        }

        [Fact]
        public void FileVersionsListTheProgramFolderAssemblies()
        {
            var programPath = ElvoTraDirectories.Instance.ElvoTraSuiteProgramPath;
            // Records whether the program folder existed, so the finally block removes it only if
            // the test made it.
            var created = !Directory.Exists(programPath);
            // The xUnit assembly is copied into the program folder as a file whose version is
            // known.
            var source = typeof(FactAttribute).Assembly.Location;
            var copy = programPath + Path.GetFileName(source);
            Directory.CreateDirectory(programPath);
            File.Copy(source, copy, true);
            try
            {
                var text = File.ReadAllText((string)app.GetType("MiviDex.FileVersionsHelper").GetMethod("CreateTempFileVersionsFileAndGetFileName").Invoke(null, new object[] { new Progress<string>() }));
                Assert.Matches("File Name: \"[^\"]*" + Path.GetFileName(source) + "\"\r\nFile Version: " + FileVersionInfo.GetVersionInfo(source).FileVersion + "\r\n", text);
                // A driver file that is missing is still listed, with a note instead of a version.
                Assert.Contains("Drivers\\CyUSB.sys\"\r\nFile Version: File does not exist or no access\r\n", text);
            }
            finally
            {
                File.Delete(copy);
                if (created)
                    Directory.Delete(programPath);
            }
        }

        /// <summary>
        /// GetEntry returns null for a missing name, so reading an absent entry fails.
        /// </summary>
        private static string read(ZipArchive aZIP, string aName)
        {
            using (var reader = new StreamReader(aZIP.GetEntry(aName).Open()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Splits a request at the block markers: part 0 comes before the block, part 1 is the
        /// block, part 2 follows it.
        /// </summary>
        private static string[] split(string aRequest) => aRequest.Split(new[] { "*RequestBlockStart*\n", "\n*RequestBlockEnd*" }, StringSplitOptions.None);

        /// <summary>
        /// Cleans the Base32 text and decrypts it, so two blocks can be compared by content.
        /// </summary>
        private static string decrypt(string aBlock) => SimpleCrypting.DecryptString(0UL, Base32Encoding.CreateCleanBase32Code(aBlock));

    }
}
