/*
 * Checks how user rights are loaded and how they are edited. The first test shows that with no
 * rights file, user management is off and every feature is allowed. It then writes a rights file
 * into a temp folder and points the local link file at that folder, which turns management on and
 * applies group inheritance and the dependencies between rights. The second test drives the user
 * manager's view model through edit, save, reload and save again, with OnSave and OnReload
 * handlers that write and reread one XML file. Both tests change the statically reached
 * UserRightsProvider and files in the local rights folder, so their finally blocks undo what they
 * created.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.UserManagement;
using Xunit;

namespace ElvoTra.Base.Tests
{
    public class UserRightsTests
    {
        /// <summary>
        /// Each call gets a new folder: the GUID in "N" format is 32 hex digits with no hyphens, so
        /// tests and runs never share a folder.
        /// </summary>
        private static string createTempFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ElvoTraUserRightsTest" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void IsFeatureAllowed_AllWithoutRights_OnlyGrantedWithActiveRightsFile()
        {
            // The test expects no link file at this point, so a fresh load leaves management
            // inactive and grants even a right that nobody configured.
            UserRightsProvider.LoadUserRightsAndShowErrorIfNecessary();
            Assert.False(UserRightsProvider.UserManagementActive);
            Assert.True(UserRightsProvider.IsFeatureAllowed(UserRight.InstallDeleteLicenses));

            var folder = createTempFolder();
            var config = new AllUserRightsConfig();
            // "Operators" is an ordinary entry used as a group: the current user below inherits
            // its ParticleScout right by naming it in InheritFromUserNames.
            config.UserRights.Add(new SingleUserRightsConfig { UserName = "Operators", AllowedRightsMapped = new[] { UserRight.ParticleScout } });
            config.UserRights.Add(new SingleUserRightsConfig
            {
                UserName = WindowsUserHelper.CurrentUserNameWithDomainPrefix,
                InheritFromUserNames = new List<string> { "Operators" },
                // TrueMatch_EditDatabase needs TrueMatch_Start, which this user lacks.
                AllowedRightsMapped = new[] { UserRight.DatabaseView, UserRight.TrueMatch_EditDatabase }
            });
            // TypeFactory.Instance scans whole assemblies, which needs WPF (absent under Mono).
            var typeFactory = new TypeFactory();
            typeFactory.RegisterType<AllUserRightsConfig>();
            typeFactory.RegisterType<SingleUserRightsConfig>();
            // The file takes the standard rights file name inside the temp folder, so the link
            // file only has to hold the folder path.
            PersistenceXMLSaver.SaveConfigToXMLFile(Path.Combine(folder, ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsFileWithoutPath), config, typeFactory);

            var linkFile = ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsLocalLinkFile;
            Directory.CreateDirectory(ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsLocalFolder);
            // The link file's whole content is the folder path, and the next load follows it to
            // the rights file.
            File.WriteAllText(linkFile, folder);
            try
            {
                // The load must happen after the link exists; without it the provider would keep
                // the state from the first load.
                UserRightsProvider.LoadUserRightsAndShowErrorIfNecessary();

                Assert.True(UserRightsProvider.UserManagementActive);
                Assert.True(UserRightsProvider.IsFeatureAllowed(UserRight.DatabaseView));
                // ParticleScout is not in this user's own list, so it is granted through the
                // inherited "Operators" entry.
                Assert.True(UserRightsProvider.IsFeatureAllowed(UserRight.ParticleScout));
                Assert.False(UserRightsProvider.IsFeatureAllowed(UserRight.TrueMatch_EditDatabase));
                // Once management is active, a right that no entry lists is refused, the opposite
                // of the result before the link existed.
                Assert.False(UserRightsProvider.IsFeatureAllowed(UserRight.InstallDeleteLicenses));
            }
            finally
            {
                // The link goes first and the folder after it, and then a reload returns the
                // provider to the no-rights state for later tests.
                File.Delete(linkFile);
                Directory.Delete(folder, true);
                UserRightsProvider.LoadUserRightsAndShowErrorIfNecessary();
            }
        }

        /// <summary>
        /// The user manager's window edits the rights of the default user, saves them into its
        /// rights file, reloads them and saves again, wired as the user manager app's Main wires it
        /// (Main itself can't load under Mono: its mainWindow field is a System.Windows.Window).
        /// </summary>
        [Fact]
        public void UserRightsManagerVM_EditSaveAndReload_KeepOnlySavedRights()
        {
            // This is the rights file in the local folder, the same place the first test's link
            // file uses, and the finally block deletes it.
            var file = ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsLocalFolder + ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsFileWithoutPath;
            var typeFactory = new TypeFactory();
            typeFactory.RegisterType<AllUserRightsConfig>();
            typeFactory.RegisterType<SingleUserRightsConfig>();
            // LoadOrCreate also works when the file does not exist yet, giving a config whose
            // default user the view model selects.
            var config = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<AllUserRightsConfig>(file, typeFactory);
            var manager = new UserRightsManager(config);
            // The lambda captures the variable config, not its value, so after OnReload reassigns
            // it, saves write the reloaded object.
            manager.OnSave += () => PersistenceXMLSaver.SaveConfigToXMLFile(file, config, typeFactory);
            manager.OnReload += () =>
            {
                config = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<AllUserRightsConfig>(file, typeFactory);
                // The manager gets the new object too, otherwise its view model would keep editing
                // the config that was replaced.
                manager.UpdateConfig(config);
            };
            var vm = manager.VM;
            // Searches every category of the selected user for the view model of one right; First
            // throws if the right is not listed.
            UserRightVM right(UserRight aRight) => vm.SelectedUser.UserRightCategories.SelectMany(x => x.UserRights).First(x => x.UserRight == aRight);
            try
            {
                // This edit is saved at once, so the file on disk holds TrueMatch_EditDatabase
                // before the reload.
                vm.SelectedUser.ToggleRightCommand.Execute(right(UserRight.TrueMatch_EditDatabase));
                vm.SaveCommand.Execute(null);
                vm.SelectedUser.ToggleRightCommand.Execute(right(UserRight.DatabaseView));
                // DatabaseView was toggled after the save, so Reload asks whether to drop the
                // unsaved change, and DialogUnitTester answers OK.
                DialogUnitTester.Run(() => vm.ReloadCommand.Execute(null), ElvoTraDialogResult.OK);

                Assert.Equal("Default", vm.SelectedUser.Name);
                Assert.Equal(RightMode.Allow, right(UserRight.TrueMatch_EditDatabase).RightMode);
                Assert.Equal(RightMode.Allow, right(UserRight.TrueMatch_Start).RightMode);
                // Deny shows that the reload threw away the DatabaseView toggle made after the
                // save.
                Assert.Equal(RightMode.Deny, right(UserRight.DatabaseView).RightMode);
                // After a reload nothing is unsaved, so Save is disabled until the next edit.
                Assert.False(vm.SaveCommand.CanExecute(null));

                // A Save after the Reload writes the reloaded rights with the edit made since.
                vm.SelectedUser.ToggleRightCommand.Execute(right(UserRight.ParticleScout));
                vm.SaveCommand.Execute(null);
                // Reads the file again, apart from the manager, so the assertions check what was
                // really written to disk.
                var saved = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreate<AllUserRightsConfig>(file, typeFactory).DefaultUserRights.AllowedRightsMapped.ToList();
                Assert.Contains(UserRight.ParticleScout, saved);
                Assert.Contains(UserRight.TrueMatch_EditDatabase, saved);
                Assert.DoesNotContain(UserRight.DatabaseView, saved);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
