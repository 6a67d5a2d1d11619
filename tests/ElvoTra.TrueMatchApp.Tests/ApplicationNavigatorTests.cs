/*
 * Checks that switching to TrueMatch or ParticleScout depends on the current user's rights. In the
 * start mode, with no rights file linked, both switches are allowed. A rights file granting the
 * current user only DatabaseView is then written to a temp folder, named in the local link file
 * and loaded; now both switches are refused, each with a dialog whose message is recorded. The
 * finally block deletes the link file and the folder and reloads the rights, so later code sees
 * the start mode again.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.UserManagement;
using Xunit;

namespace ElvoTra.TrueMatchApp.Tests
{
    public class ApplicationNavigatorTests
    {
        [Fact]
        public void SwitchingNeedsTheUserRightOfTheTarget()
        {
            // The constructor needs the WPF main window, which Mono cannot load; the checks run in
            // the start mode, as right after the program started.
            var navigator = (ApplicationNavigator)FormatterServices.GetUninitializedObject(typeof(ApplicationNavigator));
            UserRightsProvider.LoadUserRightsAndShowErrorIfNecessary();
            Assert.True(navigator.IsSwitchToTrueMatchOk());
            Assert.True(navigator.IsSwitchToParticleScoutOk());

            var folder = Path.Combine(Path.GetTempPath(), "ElvoTraNavigatorTest" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var config = new AllUserRightsConfig();
            // The user name must match the current user with domain prefix; DatabaseView is the
            // only right granted.
            config.UserRights.Add(new SingleUserRightsConfig { UserName = WindowsUserHelper.CurrentUserNameWithDomainPrefix, AllowedRightsMapped = new[] { UserRight.DatabaseView } });
            // Both config types are registered so the XML saver can write them.
            var typeFactory = new TypeFactory();
            typeFactory.RegisterType<AllUserRightsConfig>();
            typeFactory.RegisterType<SingleUserRightsConfig>();
            PersistenceXMLSaver.SaveConfigToXMLFile(Path.Combine(folder, ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsFileWithoutPath), config, typeFactory);
            var linkFile = ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsLocalLinkFile;
            Directory.CreateDirectory(ElvoTraDirectories.Instance.ElvoTraSuiteUserRightsLocalFolder);
            // The link file holds the folder's path; loading the rights then reads the file
            // written there.
            File.WriteAllText(linkFile, folder);
            try
            {
                UserRightsProvider.LoadUserRightsAndShowErrorIfNecessary();
                var messages = new List<string>();
                DialogUnitTester.Run(() =>
                {
                    Assert.False(navigator.IsSwitchToTrueMatchOk());
                    Assert.False(navigator.IsSwitchToParticleScoutOk());
                }, new ElvoTraDialogUnitTestSettings<string>(ElvoTraDialogResult.OK, messages.Add), new ElvoTraDialogUnitTestSettings<string>(ElvoTraDialogResult.OK, messages.Add));
                Assert.Equal(new[] { "Current User has no rights to use TrueMatch.", "Current User has no rights to use ParticleScout." }, messages);
            }
            finally
            {
                File.Delete(linkFile);
                Directory.Delete(folder, true);
                UserRightsProvider.LoadUserRightsAndShowErrorIfNecessary();
            }
        }
    }
}
