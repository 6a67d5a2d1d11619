/*
 * Owns the loaded spectral databases and their persisted configuration, and exposes both to the UI
 * through DatabaseManagerVM. CreateNew records the license flag, runs the upgrade check, loads the
 * default options and the XML configuration, and binds a DatabaseConfiguratorVM and a
 * DatabaseSelection to that one configuration object. Dispose and the manage dialog save that
 * object back to disk. ApplyLoadedConfiguration is the reload path used at startup and after the
 * dialog: it unloads everything, rescans the custom database folder, loads each database while
 * rejecting duplicate database IDs, then refreshes the view models and the selection and raises
 * OnDatabasesLoaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvoTra.Base;
using ElvoTra.Base.Persistence;
using ElvoTra.Base.Persistence.VersionUpdater;
using ElvoTra.Base.UserManagement;
using ElvoTra.HDF5Database;
using ElvoTra.STJapanDatabase;
using ElvoTra.TrueMatch.Search.DatabaseSelection;
using JetBrains.Annotations;

namespace ElvoTra.TrueMatch
{
  public class DatabaseManager : IDisposable, IDefaultOptionsProvider
	{
    private static readonly string configFileName = ElvoTraDirectories.Instance.TrueMatch.DatabaseConfigurationFile;
    private readonly HDF5DataBaseFile_HDFPInvoke aDummyToEnsureHDF5DatabaseDLLIsCopied;
    private readonly STJapanDatabaseAccessor aDummyToEnsureSTJapanDatabaseDLLIsCopied;

    [NotNull]
    public static DatabaseManager CreateNew(bool aIsTrueMatchLicensed)
    {
      // Set before construction because createVM, run from initialize, copies this static flag
      // into the VM.
      IsTrueMatchLicensed = aIsTrueMatchLicensed;

      var result = new DatabaseManager();
      result.initialize();

      return result;
    }

    [NotNull]
    public static DatabaseManager CreateNewDummy()
    {
      // this is for TrueMatch VersionUpdater test to not accidently replace the actual database configuration file
      IsTrueMatchLicensed = true; 
      // initialize is skipped, so configuration and ConfigurationVM stay null, and Dispose then
      // neither saves nor unloads anything.
      return new DatabaseManager();
    }

    [NotNull]
    public DatabaseManagerVM VM { get; private set; } = new DatabaseManagerVM();
    private DatabaseManagerConfiguration configuration;
    private DatabaseConfiguratorVM configurationVM;
    private bool initiallyAppliedLoadedConfiguration;


    private DatabaseManager()
    {
      MetaDataProvider = new MetaDataProviderImpl(this);
      DatabaseSpectraProvider = new DatabaseSpectraProviderImpl(this);
      // Placeholder built on a fresh configuration; initialize swaps it for one that works on the
      // configuration object that saveConfiguration writes.
      DatabaseSelection = new DatabaseSelection(new DatabaseSelectionConfiguration());
    }

    private void initialize()
    {
      // Runs before the configuration file is read below.
      TrueMatchVersionUpdater.CheckAndDoUpgrade();
      defaultOptions = DefaultApplicationOptionsConfiguration.LoadFromFileOrCreate();
      // Must come before the ConfigurationVM assignment, whose setter writes into VM; otherwise
      // the configurator would be set on the placeholder VM that is being replaced.
      VM = createVM();

      System.IO.Directory.CreateDirectory(ElvoTraDirectories.Instance.TrueMatch.CustomDatabasesPath);

      configuration = PersistenceXMLLoader.LoadConfigFromXmlFileOrCreateShowException<DatabaseManagerConfiguration>(configFileName);
      ConfigurationVM = new DatabaseConfiguratorVM(configuration);

      DatabaseSelection = new DatabaseSelection(configuration.DatabaseSelectionConfiguration); 
    }

    [NotNull]
    private DatabaseManagerVM createVM()
    {
      // Viewing, browsing and creating a backup need only the view right. Every command that
      // changes the database list needs the amend right. The help command is not gated by a right.
      return new DatabaseManagerVM
      {
        IsLicensed = IsTrueMatchLicensed,
        ManageCommand = new ActionCommand(manage, UserRight.DatabaseManagerView),
        HowToBuySTJapanCommand = new ActionCommand(() => ElvoTraHelp.ShowHelpTopic("TrueMatchSTJapan")),
        InstallExistingDatabaseCommand = new ActionCommand(() => DatabaseInstallation.InstallExistingDatabase(ConfigurationVM), UserRight.DatabaseManagerAmendEntries),
        CreateNewDatabaseCommand = new ActionCommand(createNewDatabase, UserRight.DatabaseManagerAmendEntries),
        RemoveDatabaseCommand = new ActionCommand<DatabaseInstanceVM>(p => CustomDatabaseRemover.RemoveDatabase(p, this), UserRight.DatabaseManagerAmendEntries),
        RenameDatabaseCommand = new ActionCommand<DatabaseInstanceVM>(p => CustomDatabaseRenamer.RenameDatabase(p, this), UserRight.DatabaseManagerAmendEntries),
        InstallSTJapanAccessFileCommand = new ActionCommand(() => DatabaseInstallation.InstallSTJapanAccessFile(this), UserRight.DatabaseManagerAmendEntries),
        BrowseSTJapanAccessFileFolderCommand = new ActionCommand(DatabaseInstallation.BrowseSTJapanAccessFileFolder, UserRight.DatabaseManagerView),
        InstallExistingDatabaseWithUnloadCommand = new ActionCommand(() => DatabaseInstallation.InstallExistingDatabaseWithUnload(this), UserRight.DatabaseManagerAmendEntries),
        RestoreBackupCommand = new ActionCommand(() => Backup.RestoreBackup(this), UserRight.DatabaseManagerAmendEntries),
        CreateBackupCommand = new ActionCommand(() => Backup.CreateBackup(this), UserRight.DatabaseManagerView)
      };
    }

    public static bool IsTrueMatchLicensed { get; set; }

    private DefaultApplicationOptionsConfiguration defaultOptions = new DefaultApplicationOptionsConfiguration();
    public DefaultApplicationOptionsConfiguration DefaultOptions => defaultOptions;

    public IMetaDataProvider MetaDataProvider { get; private set; }
    public IDatabaseSpectraProvider DatabaseSpectraProvider { get; private set; }
    public DatabaseSelection DatabaseSelection { get; private set; }

    public event Action OnDatabasesLoaded;
    public event Action OnConfigurationVMPropertyChanged;

    public void Dispose()
    {
      // Saves first, then unloads the databases, and disposes the shared container provider last.
      saveConfiguration();
      UnloadAllDatabases();
      ContainerProvider.Dispose();
    }

    private void saveConfiguration()
    {
      if (configuration == null) return;

      PersistenceXMLSaver.SaveConfigToXMLFileShowException(configFileName, configuration);
    }

    public DatabaseConfiguratorVM ConfigurationVM
    {
      get => configurationVM;
      private set
      {
        // Reference check: assigning the same instance raises no event and leaves VM untouched.
        if (configurationVM == value)
          return;

        configurationVM = value;
        OnConfigurationVMPropertyChanged?.Invoke();

        VM.ConfigurationVM = ConfigurationVM;
      }
    }

    /// <summary>
    /// Does nothing while ConfigurationVM is null, as on a dummy manager.
    /// </summary>
    public void UnloadAllDatabases() => ConfigurationVM?.Databases.ForEach(x => x.Unload());

    public void ApplyLoadedConfiguration()
    {
      if (ConfigurationVM == null)
        return;

      // Setting the flag here makes a later ApplyLoadedConfigurationInitial call do nothing after
      // any full reload.
      initiallyAppliedLoadedConfiguration = true;
      updateSTJapanInitString();

      UnloadAllDatabases();
      ConfigurationVM.CheckDatabaseFolderAndCreateDatabaseConfigurations();

      // The same snapshot is loaded and then passed to DatabaseSelection, so both work on the same
      // instances.
      var databases = ConfigurationVM.Databases.ToList();
      loadAllDatabasesEnsureNoSameIDs(databases);

      ConfigurationVM.UpdateDatabaseVMs();
      DatabaseSelection.UpdateDatabases(databases);

      OnDatabasesLoaded?.Invoke();
    }


#pragma warning disable 618
    private void updateSTJapanInitString()
    {
      // With no configuration, or with FastDongleSearch off, an empty init string is used.
      if (configuration?.FastDongleSearch ?? false)
      {
        ContainerProvider.STJapanInitString = configuration.STJapanInitString;
      }
      else
      {
        ContainerProvider.STJapanInitString = string.Empty;
      }
    }
#pragma warning restore 618

    public void ApplyLoadedConfigurationInitial()
    {
      // Runs at most once, and not at all if ApplyLoadedConfiguration has already run.
      if (initiallyAppliedLoadedConfiguration)
        return;

      initiallyAppliedLoadedConfiguration = true;
      ApplyLoadedConfiguration();
    }

    private static void loadAllDatabasesEnsureNoSameIDs(List<DatabaseInstance> aDatabases)
    {
      // Loading follows list order, so of two files sharing an ID the earlier one wins. For
      // example, if A and B share an ID, A loads with no rival; B then finds A, an error is shown
      // and B is unloaded.
      for (int i = 0; i < aDatabases.Count; i++)
      {
        var databaseToLoad = aDatabases[i];
        databaseToLoad.Load();
        // A database whose Load left Database null is not checked.
        if (databaseToLoad.Database != null && checkIfSameDatabaseIDIsAlreadyLoaded(aDatabases, databaseToLoad))
        {
          databaseToLoad.Unload();
        }
      }
    }

    private static bool checkIfSameDatabaseIDIsAlreadyLoaded(List<DatabaseInstance> aDatabases, DatabaseInstance aDatabaseConfToCheck)
    {
      if (aDatabaseConfToCheck.Database == null)
        return false;

      // Compares against every other entry that currently has a Database; the entry itself is
      // excluded by reference.
      var databaseConfWithSameID = aDatabases.Where(x => x.Database != null && x != aDatabaseConfToCheck).ToList().FirstOrNull(x => x.Database.DatabaseInfo.DatabaseID == aDatabaseConfToCheck.Database.DatabaseInfo.DatabaseID);
      if (databaseConfWithSameID != null)
      {
        DialogHelper.ShowError("Can't load Database \"" + aDatabaseConfToCheck.DatabaseName + "\" because its Database-Identifier is already loaded:\n\n" +
                               "Database to load: " + aDatabaseConfToCheck.DatabaseName + " (" + aDatabaseConfToCheck.FileNameWithPath + ")\n" +
                               "Already loaded:   " + databaseConfWithSameID.DatabaseName + " (" + databaseConfWithSameID.FileNameWithPath +")" + "\n\n" +
                               "This can happen if you manually copied a .h5 database file or a database was renamed and restored from a backup.");
        return true;
      }

      return false;
    }


    private void manage()
    {
      Logger.LogWithCall();
      saveConfiguration();
      UnloadAllDatabases();
      // Databases stay unloaded while the dialog is open, and the rescan lets the dialog list
      // files newly present in the folder.
      ConfigurationVM?.CheckDatabaseFolderAndCreateDatabaseConfigurations();

      DialogHelper.ShowDialog(new DatabaseManagerView { DataContext = VM }, "Database Manager", 300, 400);

      // After the dialog returns, the edited configuration is saved and everything is reloaded.
      saveConfiguration();
      ApplyLoadedConfiguration();
    }

    private void createNewDatabase()
    {
      CustomDatabaseCreator.CreateNewDatabase("");
      // Rescans so the new file gets a configuration entry; it is loaded only by the next
      // ApplyLoadedConfiguration.
      ConfigurationVM?.CheckDatabaseFolderAndCreateDatabaseConfigurations();
    }

    public IRamanDatabaseSample GetSampleByIdentifierOrNull(Guid aDatabaseID, Guid aSampleID)
    {
      if (aDatabaseID == Guid.Empty || aSampleID == Guid.Empty)
        return null; // for compatibility with older versions

      // Also yields null when ConfigurationVM is null, the database is unknown or not loaded, or
      // the sample is absent.
      var databaseConf = ConfigurationVM?.GetDatabaseByIDOrNull(aDatabaseID);
      if (databaseConf?.Database != null)
      {
        var result = databaseConf.Database.GetSampleByIDOrNull(aSampleID);
        if (result != null)
          return result;
      }

      return null;
    }
  }
}
