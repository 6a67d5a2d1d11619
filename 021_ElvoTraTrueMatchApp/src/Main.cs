/*
 * Builds and wires the whole application in the constructor, then tears it down in Dispose.
 * Startup runs in this order: initialize WPF, start the logger, show the main window and then a
 * splash screen, and load licenses and user rights. The license results decide how the TrueMatch
 * infrastructure and ParticleScout are created. An ApplicationNavigator then ties both to the
 * window and view model. initVM fills the view model's commands before the window binds to it.
 * Most commands first ask the navigator whether switching is allowed, then do their work, and
 * switch views only when that work reports success.
 */
using System;
using System.Windows;

using ElvoTra.Base;
using ElvoTra.Base.Licensing;
using ElvoTra.Base.Persistence;
using ElvoTra.TrueMatch;
using ElvoTra.ParticleScout;
using ElvoTra.Base.UserManagement;
using ElvoTra.Base.Persistence.SpectrumImporter;
using ElvoTra.ParticleScout.Microplate;
using System.Xaml;

namespace ElvoTra.TrueMatchApp
{
  internal class Main : IDisposable
  {
    public Main()
    {
      WPFApplicationHelper.InitializeWPFApplication("ElvoTra TrueMatch");

      // The logger is created right after WPF initialization, ahead of every other component, and
      // Dispose releases it last.
      loggerAndErrorHandler = new AppLoggerAndErrorHandler(ElvoTraDirectories.Instance.TrueMatchLogfilePath, "TrueMatch");

      // The main window is shown before the splash and becomes Application.Current.MainWindow, so
      // the splash appears over an already existing main window.
      var mainWindow = createAndShowMainWindow();

      var splashWindow = Splash.CreateAndShowSplash("ElvoTra TrueMatch / ParticleScout");

      LicenseProvider.LoadLicensesAndShowErrorIfNecessary();
      UserRightsProvider.LoadUserRightsAndShowErrorIfNecessary();
      // This must exist before ParticleScoutMain is built, because that object receives it to
      // enable or disable the whole window.
      var appEnableDisable = createAppDisableEnable(mainWindow);

      LicenseEntryHelper.ShowExpireSoonOrNoLicenseWarningIfNecessary(LicenseProvider.Licenses);
      var hasSpectroscopyLicense = LicenseProvider.HasValidFeature(LicenseFeature.SpectroscopyBase);
      // The infrastructure is always created; the license check only decides the flag it receives,
      // and ParticleScout likewise receives its own flag.
      trueMatchInfrastructure = TrueMatchInfrastructure.Create(hasSpectroscopyLicense);
      var hasParticleScoutLicense = LicenseProvider.HasValidFeature(LicenseFeature.ParticleAnalysis);
      particleScoutIntegrator = new ParticleScoutMain(appEnableDisable, trueMatchInfrastructure, hasParticleScoutLicense);
      trueMatchTabbed = new TrueMatchTabbed(trueMatchInfrastructure);
      // VM is a field initializer, so it already exists here even though initVM has not yet filled
      // its commands.
      applicationNavigator = new ApplicationNavigator(mainWindow, VM, particleScoutIntegrator, trueMatchTabbed);

      // Must follow the assignments above: initVM reads trueMatchTabbed.VM and
      // particleScoutIntegrator.MainVM immediately, and its command lambdas use
      // applicationNavigator.
      initVM();

      // The command properties of MainVM raise no change notification, so the DataContext is set
      // only after initVM has assigned them; the bindings then read the final values.
      mainWindow.DataContext = VM;

      // Sign-out or Windows shutdown is refused while the ParticleScout project has unsaved
      // changes.
      WPFApplicationHelper.EnsureUserCanNotEndSession(() => shouldCancelSignOutOrWindowsShutdown(VM));

      dataExchangeWithOtherTrueMatch = new DataExchangeWithOtherTrueMatch(applicationNavigator, particleScoutIntegrator, trueMatchTabbed, mainWindow);

      mainThreadWatchdog = new MainThreadWatchdog();

      // Shown only after all components and bindings are ready; MainVM starts with this flag
      // false.
      VM.ShowWelcomeScreenLabel = true;

      splashWindow.Close();

      DeveloperTestStarter.StartDevelopTests(VM, particleScoutIntegrator, applicationNavigator, dataExchangeWithOtherTrueMatch);

      WindowHelper.BringWindowToFrontAndActivate(mainWindow);
    }

    private void initVM()
    {
      VM.TrueMatchTabbedVM = trueMatchTabbed.VM;
      VM.TrueMatchTabbedView.DataContext = VM.TrueMatchTabbedVM;

      VM.ViewTrueMatchDatabaseContentCommand = new ActionCommand(() =>
        {
          if (!applicationNavigator.IsSwitchToTrueMatchOk())
            return;
          applicationNavigator.SwitchToTrueMatch();
          trueMatchTabbed.ViewDatabaseContents();
        }, UserRight.DatabaseView);

      VM.TestAddTrueMatchCommand = new ActionCommand(() =>
        {
          if (!applicationNavigator.IsSwitchToTrueMatchOk())
            return;
          applicationNavigator.SwitchToTrueMatch();
          var importedSpectra = SpectrumImporterHelper.ImportShowExceptions(new[] { @"D:\Temp\ImportTest.txt" }, SpectrumImportKind.ElvoTraASCII);
          if (importedSpectra != null)
            trueMatchTabbed.CreateTabForImport(importedSpectra);
        }, () => DeveloperFlags.IsDevelop());


      VM.ParticleScoutMainVM = particleScoutIntegrator.MainVM;
      // This action is shared by the recent-files callback, which passes a file name, and by
      // LoadParticleProjectCommand, which passes null.
      Action<string> aLoadParticleProjectAction = (aFileNameOrNull) =>
      {
        if (!applicationNavigator.IsSwitchToParticleScoutOk())
          return;

        // The switch happens only when loading returns true, so a failed or cancelled load leaves
        // the current view unchanged.
        if (particleScoutIntegrator.LoadParticleProject(aFileNameOrNull))
          applicationNavigator.SwitchToParticleScout();
      };

      VM.OnRecentFileSelectedFromView = aFileName => aLoadParticleProjectAction(aFileName);

      VM.LoadParticleProjectCommand = new ActionCommand(() => aLoadParticleProjectAction(null), UserRight.ParticleScoutProjectOpen);

      VM.LoadParticleImageCommand = new ActionCommand(() =>
        {
          Logger.LogWithCall();
          if (!applicationNavigator.IsSwitchToParticleScoutOk())
            return;
          if (particleScoutIntegrator.LoadImagesFromFilesAndAskUser(null))
            applicationNavigator.SwitchToParticleScout();
        }, UserRight.ParticleScoutProjectOpen);

      VM.ImportParticleScoutZeissCommand_NOTUSED = new ActionCommand(() =>
        {
          if (!applicationNavigator.IsSwitchToParticleScoutOk())
            return;
          if (particleScoutIntegrator.ImportZeiss(null))
            applicationNavigator.SwitchToParticleScout();
        });

      VM.ImportParticleScoutFromASCIICommandDEVELOP = new ActionCommand(() =>
        {
          if (!applicationNavigator.IsSwitchToParticleScoutOk())
            return;
          if (particleScoutIntegrator.ImportFromASCIIGetFileNameAndImport())
            applicationNavigator.SwitchToParticleScout();
        }, () => DeveloperFlags.IsDevelop());

      VM.ImportParticleScoutFromDirectoryCommandDEVELOP = new ActionCommand(() =>
        {
          if (!applicationNavigator.IsSwitchToParticleScoutOk())
            return;
          if (particleScoutIntegrator.ImportBigStitchingWithOpenFileDialog())
            applicationNavigator.SwitchToParticleScout();
        }, () => DeveloperFlags.IsDevelop());

      VM.CreateMicroplateItemsCommand = new ActionCommand(() =>
      {
        if (!applicationNavigator.IsSwitchToParticleScoutOk())
          return;
        // The connection is made before the dialog opens, whatever the user later chooses in the
        // dialog.
        particleScoutIntegrator.ConnectToElvoTraControl();
        if (MicroplateDialog.ShowDialog(particleScoutIntegrator))
          applicationNavigator.SwitchToParticleScout();
      });

      #region Import View
      // Links the import view's settings to the database manager's default import options.
      VM.ImportVM.ConnectToImportOptions(trueMatchInfrastructure.DatabaseManager.DefaultOptions.ImportOptions);

      // Unlike the menu commands above, this one imports first and switches to TrueMatch only
      // after a tab has been created for a non-null result.
      VM.ImportVM.ImportCommand = new ActionCommand<SpectrumImportKind>((aImportKind) =>
        {
          if (!applicationNavigator.IsSwitchToTrueMatchOk())
            return;

          var importedSpectra = SpectrumImporterHelper.ImportASCIIFileUserDialog(aImportKind);
          if (importedSpectra != null)
          {
            trueMatchTabbed.CreateTabForImport(importedSpectra);
            applicationNavigator.SwitchToTrueMatch();
          }
        }, UserRight.DatabaseView);
      #endregion
    }

    private static bool shouldCancelSignOutOrWindowsShutdown(MainVM aMainVM)
    {
      // Returns false when no ParticleScout view model is set; only the ParticleScoutMainVM step
      // is null-checked.
      return aMainVM.ParticleScoutMainVM?.ProjectFileInfoVM.ProjectChanged ?? false;
    }

    private static MainWindow createAndShowMainWindow()
    {
      var mainWindow = new MainWindow();
      Application.Current.MainWindow = mainWindow;
      mainWindow.Show();
      return mainWindow;
    }

    private static IAppEnableDisable createAppDisableEnable(Window aWindow)
    {
      AppEnableDisable aAppEnableDisable = new AppEnableDisable();
      // The window's IsEnabled mirrors the shared state each time that state changes.
      aAppEnableDisable.OnIsEnabledChanged += () => aWindow.IsEnabled = aAppEnableDisable.IsEnabled;

      aWindow.Closing += (s, e) =>
        {
          // Closing is cancelled while the application is disabled, so the user cannot close the
          // window in the middle of a disabled phase.
          if (!aAppEnableDisable.IsEnabled)
            e.Cancel = true;
        };

      return aAppEnableDisable;
    }

    public void Dispose()
    {
      // Each component is released here, with the logger last, after all the others.
      dataExchangeWithOtherTrueMatch?.Dispose();
      particleScoutIntegrator?.Dispose();
      trueMatchInfrastructure?.Dispose();
      trueMatchTabbed?.Dispose();
      mainThreadWatchdog?.Dispose();
      loggerAndErrorHandler?.Dispose();
    }

    #region Members and Properties
    readonly MainVM VM = new MainVM();
    readonly TrueMatchTabbed trueMatchTabbed;
    readonly DataExchangeWithOtherTrueMatch dataExchangeWithOtherTrueMatch;
    readonly TrueMatchInfrastructure trueMatchInfrastructure;
    readonly AppLoggerAndErrorHandler loggerAndErrorHandler;
    readonly ApplicationNavigator applicationNavigator;
    readonly ParticleScoutMain particleScoutIntegrator;
    readonly MainThreadWatchdog mainThreadWatchdog;
    #endregion
  }
}
