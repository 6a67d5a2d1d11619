/*
 * Computes the TrueMatch application's paths once, in the constructor, from an ElvoTraDirectories
 * instance. Configuration files go under the suite config folder, user settings under the per-user
 * suite folder, databases and example reports under common files, and the executable under the
 * program folder. Only InitialExportDirectory can change afterwards.
 */
using System;

namespace ElvoTra.Base.Persistence
{
  public class TrueMatchAppDirectories
  {
    /// <summary>
    /// Defaults to the current user's desktop; this is the only settable member.
    /// </summary>
    public string InitialExportDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

    public TrueMatchAppDirectories(ElvoTraDirectories aElvoTraDirectories)
    {
      // Ends in a backslash and names both the config subfolder and the user-settings subfolder.
      string appFolderName = "ElvoTra TrueMatch\\";
      TrueMatchConfigRootPath = aElvoTraDirectories.ElvoTraSuiteConfigPath + appFolderName;

      ParticleScoutConfigurationFile = TrueMatchConfigRootPath + "ParticleScoutConfiguration.xml";

      ParticleScoutExampleReportsZIPFile = aElvoTraDirectories.ElvoTraSuiteCommonFilesPath + "ParticleScoutExampleReports.zip";
      // This points at the machine-wide ElvoTra folder, not the suite folder.
      ParticleScoutFeatureManualTrueSurfaceFile = ElvoTraDirectories.ElvoTraProgramDataPath + "ParticleScoutManualTrueSurface.txt";

      // Image Editing Configuration
      ImageEditingFile = TrueMatchConfigRootPath + "ImageEditingConfiguration.xml";

      // Configuration
      DatabaseConfigurationFile = TrueMatchConfigRootPath + "DatabaseConfiguration.xml";

      // Static User Settings
      UserSettingsPath = aElvoTraDirectories.ElvoTraSuiteUserPath + appFolderName;
      UserSettingsFile = UserSettingsPath + "UserSettings.xml";

      CustomDatabasesPath = aElvoTraDirectories.ElvoTraSuiteCommonFilesPath + "ElvoTraTrueMatchDatabases\\CustomDatabases\\";
      ElvoTraDemoDatabasesPath = aElvoTraDirectories.ElvoTraSuiteCommonFilesPath + "ElvoTraTrueMatchDatabases\\ElvoTraDemoDatabases\\";

      // Like the manual true-surface file, this path sits under the machine-wide program data
      // root, not under the suite folder.
      STJapanDatabasePath = ElvoTraDirectories.ElvoTraProgramDataPath + "Common Files\\Spectral Databases\\ST Japan\\";

      ExeFile = aElvoTraDirectories.ElvoTraSuiteProgramPath + "ElvoTra.TrueMatchApp.exe";
    }

    public string DatabaseConfigurationFile { get; }

    public string CustomDatabasesPath { get; }

    public string ElvoTraDemoDatabasesPath { get; }

    public string STJapanDatabasePath { get; }

    public string ImageEditingFile { get; }

    public string TrueMatchConfigRootPath { get; }

    public string UserSettingsPath { get; }

    public string UserSettingsFile { get; }

    public string ExeFile { get; }

    public string ParticleScoutConfigurationFile { get; }

    public string ParticleScoutExampleReportsZIPFile { get; }

    public string ParticleScoutFeatureManualTrueSurfaceFile { get; }
  }
}
