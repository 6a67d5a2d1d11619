/*
 * Holds video-service configuration paths derived from a ServiceDirectories instance.
 * SetConfigurationFolderString points the Imaging Source and Falcon config files and the
 * default-settings prefix at the chosen configuration folder. CopyConfiguration copies those files
 * from the current folder into another folder under the service's original path.
 */
using System.IO;
using System.Linq;

namespace ElvoTra.Base.Persistence
{
  public class VideoDirectories
  {
    private readonly ServiceDirectories myServiceDirectories;
    /// <summary>
    /// Empty until SetConfigurationFolderString runs, together with the three paths below, and
    /// CopyConfiguration relies on all of them.
    /// </summary>
    public string AdjustedPath { get; private set; } = "";
    public const string ImagingSourceDefaultSettingsPrefix = "ImagingSource_DefaultSettings-";

    public string ConfigImagingSourceFile { get; private set; } = "";
    public string ConfigFalconFile { get; private set; } = "";
    public string ImagingSourceDefaultSettingsPathWithPrefix { get; private set; } = "";

    public VideoDirectories(ServiceDirectories aMyServiceDirectories)
    {
      myServiceDirectories = aMyServiceDirectories;
      OriginalPath = aMyServiceDirectories.OriginalPath; // Default
    }

    /// <summary>
    /// FileHelper normalises the folder string, which is then appended to OriginalPath. For
    /// example, with normalised folder "A\" the Imaging Source file becomes OriginalPath +
    /// "A\VideoServiceImagingSourceConfig.xml".
    /// </summary>
    public void SetConfigurationFolderString(string aConfigurationFolderStringOrNull)
    {
      aConfigurationFolderStringOrNull = FileHelper.EnsureFolderBackslashIfNotEmptyNullable(aConfigurationFolderStringOrNull);

      AdjustedPath = OriginalPath + aConfigurationFolderStringOrNull;

      ConfigImagingSourceFile = AdjustedPath + "VideoServiceImagingSourceConfig.xml";
      ConfigFalconFile = AdjustedPath + "VideoServiceFalconConfig.xml";

      ImagingSourceDefaultSettingsPathWithPrefix = AdjustedPath + ImagingSourceDefaultSettingsPrefix;
    }

    public void CopyConfiguration(string aTargetConfigurationString)
    {
      aTargetConfigurationString = FileHelper.EnsureFolderBackslashIfNotEmpty(aTargetConfigurationString);
      string newPath = myServiceDirectories.OriginalPath + aTargetConfigurationString;

      if (File.Exists(ConfigImagingSourceFile))
        File.Copy(ConfigImagingSourceFile, newPath + Path.GetFileName(ConfigImagingSourceFile), true);
      if (File.Exists(ConfigFalconFile))
        File.Copy(ConfigFalconFile, newPath + Path.GetFileName(ConfigFalconFile), true);

      // Copy all relevant Imaging Source auto-generated default settings
      var aISDefaultSettingsFiles = Directory.EnumerateFiles(AdjustedPath).Where(f => f.Contains(ImagingSourceDefaultSettingsPrefix)).ToList();
      // Files are matched by substring on the full path, so any top-level file containing the
      // prefix is copied, overwriting the target.
      foreach (var aISDefaultSettingsFile in aISDefaultSettingsFiles)
        File.Copy(aISDefaultSettingsFile, newPath + Path.GetFileName(aISDefaultSettingsFile), true);
    }

    public string OriginalPath { get; }
  }
}
