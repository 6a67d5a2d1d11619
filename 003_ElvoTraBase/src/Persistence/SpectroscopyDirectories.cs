/*
 * Derives spectroscopy paths from a ServiceDirectories instance. The constructor fixes the
 * calibration, camera-settings and definition paths under the suite's common config, common
 * definitions and protocols folders. The CCD and spectrograph hardware-configuration files instead
 * follow the folder chosen through SetConfigurationFolderString. CopyConfiguration copies those
 * configuration-dependent files from the current folder into another folder under the service's
 * original path.
 */
using System.IO;
using System.Linq;

namespace ElvoTra.Base.Persistence
{
  /// <summary>
  /// Spectroscopy Directories
  /// </summary>
  public class SpectroscopyDirectories
  {
    private readonly ServiceDirectories myServiceDirectories;
    /// <summary>
    /// Empty until SetConfigurationFolderString runs, as are the two hardware-configuration file
    /// paths. CopyConfiguration reads all three, so a folder must be selected first.
    /// </summary>
    public string AdjustedPath { get; private set; } = "";
    public const string SpectrographCalibrationsIndexFileNameOnly = "_SpectrographCalibrationsIndex.xml";

    public string CCDHardwareConfigurationFile { get; private set; } = "";
    public string CameraSettingsPath { get; private set; } = "";
    public const string CameraSettingsPrefix = "CCDCameraSettings-";
    /// <summary>
    /// Built once in the constructor from the common Spectroscopy config folder, so camera-settings
    /// file names do not change with the configuration folder.
    /// </summary>
    private readonly string cameraSettingsPathWithPrefix = "";
    public string SpectrographHardwareConfigurationFile { get; private set; } = "";
    private readonly string spectroscopyDefinitionsPath;

    public SpectroscopyDirectories(ServiceDirectories aMyServiceDirectories)
    {
      myServiceDirectories = aMyServiceDirectories;

      // The constructor reads the service's value once and keeps that string.
      OriginalPath = aMyServiceDirectories.OriginalPath; // Default
      spectroscopyDefinitionsPath = aMyServiceDirectories.ElvoTraDirectories.ElvoTraSuiteCommonDefinitionsPath + "Spectroscopy\\";

      string spectroscopyConfigurationPath = myServiceDirectories.ElvoTraDirectories.ElvoTraSuiteCommonConfigPath + "Spectroscopy\\";
      CalibrationDefaultSettingsFile = spectroscopyConfigurationPath + "SpectrographCalibrationDefaultSettings.xml";
      CurrentSpectrographCalibrationFile = spectroscopyConfigurationPath + "SpectrographCalibrations.xml";
      CameraSettingsPath = spectroscopyConfigurationPath;
      cameraSettingsPathWithPrefix = CameraSettingsPath + CameraSettingsPrefix;

      GratingsFile = spectroscopyDefinitionsPath + "Gratings.txt";
      AtomEmissionLinesFile = spectroscopyDefinitionsPath + "Atom Emission Lines.txt";
      RamanPeaksFile = spectroscopyDefinitionsPath + "Raman Peaks.txt";

      UHTSSetupInfoFile = spectroscopyDefinitionsPath + "UHTS Setup Info.txt";
      UHTSCalDefFile = spectroscopyDefinitionsPath + "UHTS Cal Def.txt";
      UHTSInfoFile = spectroscopyDefinitionsPath + "UHTS Infos.txt";

      ActonCalDefFile = spectroscopyDefinitionsPath + "Acton Cal Def.txt";
      ActonInfoFile = spectroscopyDefinitionsPath + "Acton Infos.txt";

      FixedCalDefFile = spectroscopyDefinitionsPath + "FixedGrating Cal Def.txt";
      FixedInfoFile = spectroscopyDefinitionsPath + "FixedGrating Infos.txt";

      SpectrographCalibrationProtocolsPath = aMyServiceDirectories.ElvoTraDirectories.ElvoTraSuiteProtocolsRootPath + "SpectrographCalibrations\\";
      SpectrographCalibrationsIndexFile = SpectrographCalibrationProtocolsPath + SpectrographCalibrationsIndexFileNameOnly;
    }

    /// <summary>
    /// FileHelper normalises the folder string, which is then appended to OriginalPath, and both
    /// hardware file names are rebuilt from the result. For example, if the normalised folder is
    /// "A\", the CCD file becomes OriginalPath + "A\CCDHardwareConfiguration.xml".
    /// </summary>
    public void SetConfigurationFolderString(string aConfigurationFolderStringOrNull)
    {
      aConfigurationFolderStringOrNull = FileHelper.EnsureFolderBackslashIfNotEmptyNullable(aConfigurationFolderStringOrNull);

      AdjustedPath = OriginalPath + aConfigurationFolderStringOrNull;

      CCDHardwareConfigurationFile = AdjustedPath + "CCDHardwareConfiguration.xml";
      SpectrographHardwareConfigurationFile = AdjustedPath + "SpectrographHardwareConfiguration.xml";
    }

    /// <summary>
    /// Copies from the current AdjustedPath into the service's original path plus the normalised
    /// target, overwriting existing files. Each hardware-configuration file is copied only when it
    /// exists.
    /// </summary>
    public void CopyConfiguration(string aTargetConfigurationString)
    {
      aTargetConfigurationString = FileHelper.EnsureFolderBackslashIfNotEmpty(aTargetConfigurationString);
      string newPath = myServiceDirectories.OriginalPath + aTargetConfigurationString;

      if (File.Exists(CCDHardwareConfigurationFile))
        File.Copy(CCDHardwareConfigurationFile, newPath + Path.GetFileName(CCDHardwareConfigurationFile), true);

      // Copy all relevant camera settings
      var ccdCameraSettingsFiles = Directory.EnumerateFiles(AdjustedPath).Where(f => f.Contains(CameraSettingsPrefix)).ToList();
      // Files are picked by substring match on the full path from Directory.EnumerateFiles. Any
      // top-level file whose path contains the prefix qualifies, not only names that start with
      // it.
      foreach (var ccdCameraSettingsFile in ccdCameraSettingsFiles)
        File.Copy(ccdCameraSettingsFile, newPath + Path.GetFileName(ccdCameraSettingsFile), true);

      if (File.Exists(SpectrographHardwareConfigurationFile))
        File.Copy(SpectrographHardwareConfigurationFile, newPath + Path.GetFileName(SpectrographHardwareConfigurationFile), true);
    }

    /// <summary>
    /// For example, unique string "X1" gives the common config folder +
    /// "Spectroscopy\CCDCameraSettings-X1.xml".
    /// </summary>
    public string GetCameraSettingsFileNameForUniqueString(string ccdUniqueString) => cameraSettingsPathWithPrefix + ccdUniqueString + ".xml";

    /// <summary>
    /// Vendor files live in the common definitions Spectroscopy folder; vendor "V" gives
    /// V_ReadoutModes.txt and V_BinningModes.txt there.
    /// </summary>
    public string GetReadOutModesFileByVendor(string aCCDVendor) => spectroscopyDefinitionsPath + aCCDVendor + "_ReadoutModes.txt";
    public string GetBinningModesFileByVendor(string aCCDVendor) => spectroscopyDefinitionsPath + aCCDVendor + "_BinningModes.txt";

    public string OriginalPath { get; }
    public string CurrentSpectrographCalibrationFile { get; }
    public string SpectrographCalibrationProtocolsPath { get; }
    public string SpectrographCalibrationsIndexFile { get; }
    public string CalibrationDefaultSettingsFile { get; }
    public string GratingsFile { get; }
    public string AtomEmissionLinesFile { get; }
    public string RamanPeaksFile { get; }
    public string UHTSSetupInfoFile { get; }
    public string UHTSCalDefFile { get; }
    public string UHTSInfoFile { get; }
    public string ActonCalDefFile { get; }
    public string ActonInfoFile { get; }
    public string FixedCalDefFile { get; }
    public string FixedInfoFile { get; }
  }
}
