/*
 * Builds the set of folder and file paths the suite uses: static paths under the user profile, the
 * machine-wide program data folder and the temp folder, plus suite-specific paths held by one
 * lazily created instance. That instance uses the suite name from SuiteNamesProvider. Its
 * constructor first assigns every suite path and then creates the TrueMatch, MicroscopeControlApp
 * and Service helpers, which receive the instance. Last, it loads the stored configuration
 * selection. Selecting a configuration folder rewrites the adjusted hardware-settings and
 * user-configuration paths and passes the same string to MicroscopeControlApp and Service.
 * CopyConfiguration copies the current configuration through the same objects.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using ElvoTra.Base.Persistence.VersionUpdater;

namespace ElvoTra.Base.Persistence
{
  public class ElvoTraDirectories
  {
    /// <summary>
    /// Both roots end in a backslash, and the paths below are built by plain string concatenation,
    /// so every folder value must keep its trailing backslash.
    /// </summary>
    public static readonly string ElvoTraUserPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "\\ElvoTra\\";
    public static readonly string ElvoTraProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ElvoTra\\";

    /// <summary>
    /// Static readonly fields are initialised in textual order, so each field must follow the
    /// fields it concatenates. If it were moved above them, it would read null and produce a path
    /// without its root.
    /// </summary>
    public static readonly string ElvoTraWPFSoftwareRenderingFile = ElvoTraProgramDataPath + "ElvoTraWPFSoftwareRendering.txt";

    // Application specific
    public static readonly string ElvoTraStaticUserSettingsPath = ElvoTraUserPath + "Static User Settings\\";
    public static readonly string ElvoTraRecentFilesPath = ElvoTraStaticUserSettingsPath + "Recent Files\\";
    public static readonly string ElvoTraStartupPositionFilesPath = ElvoTraStaticUserSettingsPath + "Startup Positions\\";

    public static readonly string ElvoTraTextFavoritesPath = ElvoTraStaticUserSettingsPath + "TextFavorites\\";

    // Temp
    public static readonly string ElvoTraTempPath = Path.GetTempPath() + "ElvoTra\\";
    /// <summary>
    /// ClearTempOutlookAttachmentsPath empties this folder.
    /// </summary>
    public static readonly string ElvoTraTempOutlookAttachmentsPath = ElvoTraTempPath + "OutlookAttachments\\";

    /// <summary>
    /// Recursively deletes the attachments folder and does nothing when the folder is absent. Any
    /// failure, such as a locked file, is swallowed, so the folder can survive the call and the
    /// caller is not told.
    /// </summary>
    public static void ClearTempOutlookAttachmentsPath()
    {
      try
      {
        if (Directory.Exists(ElvoTraTempOutlookAttachmentsPath))
          Directory.Delete(ElvoTraTempOutlookAttachmentsPath, true);
      }
      catch
      {
        // Ignore Exceptions
      }
    }

    public static readonly string DeveloperFlagsFileName = ElvoTraProgramDataPath + "DeveloperFlags.txt";
    /// <summary>
    /// LoadConfigurationSelectionAndSetRootFolders prepends this to the stored folder name, so a
    /// stored "A" becomes the folder string "ConfigurationFolder A".
    /// </summary>
    public static readonly string ConfigurationPathPrefix = "ConfigurationFolder ";

    // Application specific
    public static readonly string ElvoTraDatabaseUserSettingsFile = ElvoTraStaticUserSettingsPath + "ElvoTra Database\\UserConfigruation.xml";
    public static readonly string ElvoTraDatabaseOutlookUserSettingsFile = ElvoTraStaticUserSettingsPath + "ElvoTra Database\\UserConfigruationOutlook.xml";

    public static readonly string ElvoTraLogFileViewerUserSettingsFile = ElvoTraStaticUserSettingsPath + "ElvoTra LogFileViewer\\LogFileViewerUserSettings.xml";

    #region Singleton                                                      

    private static ElvoTraDirectories instance;

    /// <summary>
    /// For a static member, Synchronized locks on the type, so concurrent first accesses construct
    /// only one instance. The suite name is read once, at that moment, and the cached instance is
    /// never replaced.
    /// </summary>
    public static ElvoTraDirectories Instance
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      get
      {
        if (instance == null)
          instance = new ElvoTraDirectories(SuiteNamesProvider.CurrentSuiteNameForDirectories);
        return instance;
      }
    }

    #endregion

    /// <summary>
    /// Private, so the Instance getter is the only way to create one.
    /// </summary>
    private ElvoTraDirectories(string aElvoTraSuiteName)
    {
      #region Paths and Files ending with path

      // Every suite path below derives from this one: the program data root, then the suite name,
      // then a backslash. For example, suite name "S" gives ...\ElvoTra\S\.
      ElvoTraSuitePath = ElvoTraProgramDataPath + aElvoTraSuiteName + "\\";
      ElvoTraSuiteLogFileRootPath = ElvoTraSuitePath + "Log Files\\";

      ElvoTraSuiteProtocolsRootPath = ElvoTraSuitePath + "Protocols\\";

      ElvoTraSuiteConfigPath = ElvoTraSuitePath + "Configs\\";
      ElvoTraSuiteCommonConfigPath = ElvoTraSuiteConfigPath + "Common Configs\\";
      ElvoTraSuiteCommonUserDefaultsPath = ElvoTraSuiteCommonConfigPath + "UserDefaultsCommon\\";

      ElvoTraSuiteLicensePath = ElvoTraSuiteCommonConfigPath + "License\\";
      ElvoTraSuiteLicenseFile = ElvoTraSuiteLicensePath + "Licenses.xml";
      // Same License folder as Licenses.xml, but with the .wps extension.
      ElvoTraSuiteOldLicenseWIPFile = ElvoTraSuiteCommonConfigPath + "License\\" + "Licenses.wps";

      ElvoTraSuiteUserRightsLocalFolder = ElvoTraSuiteCommonConfigPath + "ElvoTraUserRights\\";
      ElvoTraSuiteUserRightsLocalLinkFile = ElvoTraSuiteUserRightsLocalFolder + "UserRightsPath.txt";
      // Only a file name; callers must combine it with a folder.
      ElvoTraSuiteUserRightsFileWithoutPath = "ElvoTraUserRights.xml";

      ElvoTraConfigurationSelectionFile = ElvoTraSuiteCommonConfigPath + "InternalSettings\\" + "ConfigurationSelection.xml";

      ElvoTraSuiteCommonFilesPath = ElvoTraSuitePath + "Common Files\\";
      ElvoTraSuiteCommonDefinitionsPath = ElvoTraSuiteCommonFilesPath + "Definitions\\";

      // These roots stay fixed; SetConfigurationFolderString derives the adjusted paths from them.
      OriginalWCHardwareSettingsPath = ElvoTraSuiteConfigPath + "ElvoTra Control\\HardwareSettings\\";
      OriginalWCUserConfigsProgramDataPathRoot = ElvoTraSuiteConfigPath + "ElvoTra Control\\UserDefaults\\UserConfigurations\\";

      ConfiguratorSamplePositionerDefinitionsFile = ElvoTraSuiteCommonDefinitionsPath + "Configurator\\" + "SamplePositioners.txt";
      ConfiguratorZStageDefinitionsFile = ElvoTraSuiteCommonDefinitionsPath + "Configurator\\" + "ZStages.txt";
      ConfiguratorScanTablesDefinitionsFile = ElvoTraSuiteCommonDefinitionsPath + "Configurator\\" + "ScanTables.txt";
      ConfiguratorISCameraDefinitionsFile = ElvoTraSuiteCommonDefinitionsPath + "Configurator\\" + "ImagingSourceCameraSettings.txt";

      // The installation folder under Program Files (x86), unlike the other suite paths, which sit
      // under program data or the user profile.
      ElvoTraSuiteProgramPath = DirectoryHelper.GetProgramFilesX86Path() + "\\ElvoTra\\" + aElvoTraSuiteName + "\\";
      ElvoTraSuiteUserPath = ElvoTraUserPath + aElvoTraSuiteName + "\\";

      ExportManagerUserSettingsPath = ElvoTraSuiteUserPath + "ElvoTra ExportManager\\";
      ExportManagerUserSettingsFile = ExportManagerUserSettingsPath + "UserSettings.xaml";

      ServiceMonitorLogfilePath = ElvoTraSuiteLogFileRootPath + "ServiceMonitor\\";
      CreateSupportZIPAppLogfilePath = ElvoTraSuiteLogFileRootPath + "SupportZIP\\";
      UserManagerAppLogfilePath = ElvoTraSuiteLogFileRootPath + "UserManager\\";
      ExportManagerAppLogfilePath = ElvoTraSuiteLogFileRootPath + "ExportManager\\";
      ImportH5NORVOLORAppLogfilePath = ElvoTraSuiteLogFileRootPath + "ImportH5NORVOLOR\\";
      ElvoTraSuiteCopySettingsAppLogfilePath = ElvoTraSuiteLogFileRootPath + "CopySettings\\";
      LicenseManagerAppLogfilePath = ElvoTraSuiteLogFileRootPath + "LicenseManager\\";

      FileExchangeAppLogfilePath = ElvoTraSuiteLogFileRootPath + "FileExchange\\";
      LogFileViewerLogfilePath = ElvoTraSuiteLogFileRootPath + "LogFileViewer\\";
      TrueMatchLogfilePath = ElvoTraSuiteLogFileRootPath + "TrueMatch\\";

      MicroscopeControlLogfilePath = ElvoTraSuiteLogFileRootPath + "MicroscopeControl\\";
      ServiceLogfilePath = ElvoTraSuiteLogFileRootPath + "InstrumentationService\\";

      ObjectiveManagerLogFilePath = ElvoTraSuiteLogFileRootPath + "ObjectiveManager\\";

      ElvoTraControlLogfilePath = ElvoTraSuiteLogFileRootPath + "ElvoTra Control\\";
      ElvoTraProjectLogfilePath = ElvoTraSuiteLogFileRootPath + "ElvoTra Project\\";
      ElvoTraDatabaseLogfilePath = ElvoTraSuiteLogFileRootPath + "ElvoTra Database\\";

      CreateSupportZIPExeFile = ElvoTraSuiteProgramPath + "ElvoTra.CreateSupportZipApp.exe";
      ElvoTraControlExeFile = ElvoTraSuiteProgramPath + "ElvoTraControl.exe";

      var help = ElvoTraSuiteCommonFilesPath + "Help\\";
      ElvoTraSuiteHelpFile = help + "ElvoTraSuiteHelp.chm";
      ElvoTraHtmlHelpLauncherFile = help + "ElvoTraHtmlHelpLauncher.exe";

      SpectraForMaskPath = ElvoTraSuiteCommonFilesPath + "SpectraForMask\\";
      SpectralUserMasksFile = ElvoTraSuiteCommonUserDefaultsPath + "SpectralMasks.txt";

      #endregion

      // Each helper receives this partly built instance. TrueMatchAppDirectories reads several
      // suite paths in its constructor, so all the assignments above must come first.
      TrueMatch = new TrueMatchAppDirectories(this);
      MicroscopeControlApp = new MicroscopeControlAppDirectories(this);
      Service = new ServiceDirectories(this);

      // Must run after MicroscopeControlApp and Service exist, because
      // SetConfigurationFolderString calls into both and would dereference null otherwise.
      LoadConfigurationSelectionAndSetRootFolders();
    }

    /// <summary>
    /// Applies the stored folder: a stored "A" becomes "ConfigurationFolder A", while a null stored
    /// folder passes null and selects the default paths. It is public, so it can be called again to
    /// reapply the selection file.
    /// </summary>
    public void LoadConfigurationSelectionAndSetRootFolders()
    {
      var configurationSelection = ConfigurationLoader.LoadConfiguration(ElvoTraConfigurationSelectionFile);
      string configurationFolderStringOrNull = null;
      if (configurationSelection.ConfigurationFolderStringWithoutPrefixOrNull != null)
        configurationFolderStringOrNull = ConfigurationPathPrefix + configurationSelection.ConfigurationFolderStringWithoutPrefixOrNull;
      SetConfigurationFolderString(configurationFolderStringOrNull);
    }

    /// <summary>
    /// Full path to Suite: E.g. C:\Program Files (x86)\ElvoTra\ElvoTra Suite\
    /// </summary>
    public string ElvoTraSuiteProgramPath { get; }

    /// <summary>
    /// Full path to Suite: E.g. C:\Users\%UserName%\ElvoTra\ElvoTra Suite\
    /// </summary>
    public string ElvoTraSuiteUserPath { get; }

    public string ElvoTraSuiteLogFileRootPath { get; }

    public string ElvoTraSuiteProtocolsRootPath { get; }

    public string ElvoTraSuitePath { get; }

    public string ElvoTraSuiteConfigPath { get; }

    public string ElvoTraSuiteCommonFilesPath { get; }

    public string ElvoTraSuiteCommonDefinitionsPath { get; }

    public string ElvoTraSuiteCommonConfigPath { get; }

    public string ElvoTraSuiteCommonUserDefaultsPath { get; }

    public string ElvoTraSuiteLicensePath { get; }

    public string ElvoTraSuiteLicenseFile { get; }

    public string ElvoTraSuiteOldLicenseWIPFile { get; }

    public string ElvoTraSuiteUserRightsLocalFolder { get; }

    public string ElvoTraSuiteUserRightsLocalLinkFile { get; }

    public string ElvoTraSuiteUserRightsFileWithoutPath { get; }

    public string ElvoTraConfigurationSelectionFile { get; }

    public string SpectralUserMasksFile { get; }

    public string ConfiguratorISCameraDefinitionsFile { get; }

    public string ConfiguratorSamplePositionerDefinitionsFile { get; }

    public string ConfiguratorZStageDefinitionsFile { get; }

    public string ConfiguratorScanTablesDefinitionsFile { get; }

    public string ElvoTraHtmlHelpLauncherFile { get; }

    public string ElvoTraSuiteHelpFile { get; }

    public string CreateSupportZIPExeFile { get; }

    public string ElvoTraControlExeFile { get; }

    public string FileExchangeAppLogfilePath { get; }

    public string ServiceMonitorLogfilePath { get; }

    public string CreateSupportZIPAppLogfilePath { get; }

    public string ElvoTraSuiteCopySettingsAppLogfilePath { get; }

    public string ImportH5NORVOLORAppLogfilePath { get; }

    public string ExportManagerAppLogfilePath { get; }

    public string ExportManagerUserSettingsPath { get; }

    public string ExportManagerUserSettingsFile { get; }

    public string UserManagerAppLogfilePath { get; }

    public string LicenseManagerAppLogfilePath { get; }

    public string LogFileViewerLogfilePath { get; }

    public string TrueMatchLogfilePath { get; }

    public string MicroscopeControlLogfilePath { get; }

    public string ServiceLogfilePath { get; }

    public string ObjectiveManagerLogFilePath { get; }

    public string ElvoTraControlLogfilePath { get; }

    public string ElvoTraProjectLogfilePath { get; }

    public string ElvoTraDatabaseLogfilePath { get; }

    /// <summary>
    /// Holds the folder string exactly as passed in, including any prefix, or null when no
    /// configuration is selected.
    /// </summary>
    public string ConfigurationFolderName { get; private set; }

    public string AdjustedWCHardwareSettingsPath { get; private set; }
    public string OriginalWCHardwareSettingsPath { get; }

    public string AdjustedWCUserConfigsProgramDataPath { get; private set; }
    public string OriginalWCUserConfigsProgramDataPathRoot { get; }

    public string SpectraForMaskPath { get; }

    public TrueMatchAppDirectories TrueMatch { get; }

    public MicroscopeControlAppDirectories MicroscopeControlApp { get; }
    public ServiceDirectories Service { get; }

    /// <summary>
    /// Null keeps hardware settings directly in the root but sends user configurations to a Default
    /// subfolder. A name puts both in a subfolder of that name: "ConfigurationFolder A" gives
    /// ...\HardwareSettings\ConfigurationFolder A\ and ...\UserConfigurations\ConfigurationFolder
    /// A\. The string is passed unchanged to MicroscopeControlApp and Service.
    /// </summary>
    public void SetConfigurationFolderString(string aConfigurationFolderStringOrNull)
    {
      ConfigurationFolderName = aConfigurationFolderStringOrNull;

      var newWCHardwareSettingsPath = OriginalWCHardwareSettingsPath;
      if (ConfigurationFolderName != null)
        newWCHardwareSettingsPath += ConfigurationFolderName + "\\";
      AdjustedWCHardwareSettingsPath = newWCHardwareSettingsPath;

      var newWCUserConfigsProgramDataPath = OriginalWCUserConfigsProgramDataPathRoot + "Default\\";
      if (ConfigurationFolderName != null)
        newWCUserConfigsProgramDataPath = OriginalWCUserConfigsProgramDataPathRoot + ConfigurationFolderName + "\\";
      AdjustedWCUserConfigsProgramDataPath = newWCUserConfigsProgramDataPath;

      MicroscopeControlApp.SetConfigurationFolderString(aConfigurationFolderStringOrNull);
      Service.SetConfigurationFolderString(aConfigurationFolderStringOrNull);
    }

    /// <summary>
    /// Copies from the currently adjusted folders into the named folder under each original root;
    /// the current selection stays unchanged. Hardware settings and user configurations are copied
    /// first, then the two helpers copy theirs.
    /// </summary>
    public void CopyConfiguration(string aTargetConfigurationFolderString)
    {
      copyHardwareSettingsFiles(aTargetConfigurationFolderString);
      copyUserConfigurationFiles(aTargetConfigurationFolderString);
      MicroscopeControlApp.CopyConfiguration(aTargetConfigurationFolderString);
      Service.CopyConfiguration(aTargetConfigurationFolderString);
    }

    /// <summary>
    /// Returns when the current hardware folder is missing. Otherwise it copies only top-level .whd
    /// files and overwrites existing targets. The target string is joined directly to each file
    /// name, so it needs a trailing backslash for the files to land inside the created folder.
    /// </summary>
    private void copyHardwareSettingsFiles(string aTargetConfigurationFolderString)
    {
      if (!Directory.Exists(AdjustedWCHardwareSettingsPath))
        return;

      Directory.CreateDirectory(OriginalWCHardwareSettingsPath + aTargetConfigurationFolderString);
      foreach (string file in Directory.GetFiles(AdjustedWCHardwareSettingsPath, "*.whd", SearchOption.TopDirectoryOnly))
        File.Copy(file, OriginalWCHardwareSettingsPath + aTargetConfigurationFolderString + Path.GetFileName(file), true);
    }

    /// <summary>
    /// Skipped when the current user-configuration folder is absent; otherwise FileHelper copies it
    /// to the target under the user-configurations root.
    /// </summary>
    private void copyUserConfigurationFiles(string aTargetConfigurationFolderString)
    {
      if (!Directory.Exists(AdjustedWCUserConfigsProgramDataPath))
        return;

      FileHelper.CopyDirectoryOverwriteExistingFiles(AdjustedWCUserConfigsProgramDataPath, OriginalWCUserConfigsProgramDataPathRoot + aTargetConfigurationFolderString, true);
    }
  }
}
