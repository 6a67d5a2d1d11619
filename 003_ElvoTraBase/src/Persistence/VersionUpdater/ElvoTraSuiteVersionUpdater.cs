/*
 * Declares every configuration file and folder that may be taken over from an older ElvoTra Suite
 * install and hands the list to the shared upgrade runner. Each target names a destination under
 * the current directories and a set of source folders, ordered newest first. Some targets are
 * single files, others match files or folders by wildcard. Once the upgrade step returns, a
 * default hardware settings file is copied if the WC hardware settings folder has no .whd file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static ElvoTra.Base.FileLister;

namespace ElvoTra.Base.Persistence.VersionUpdater
{
    public static class ElvoTraSuiteVersionUpdater
    {
		/// <summary>
		/// This runs the upgrade process, which is skipped once the service's upgrade marker file
		/// exists. The default hardware settings step runs afterwards in every case.
		/// </summary>
		public static void CheckAndDoUpdate()
		{
			// Targets are added in the order they appear below, and this list is passed to
			// RunUpgradeProcess unchanged.
			var configuredList = new List<UpdaterTargetBase>();

            // The configuration folder string is set to null before curDir is read, so every
            // target path below comes from the instance after that call.
            ElvoTraDirectories.Instance.SetConfigurationFolderString(null);
            ElvoTraDirectories curDir = ElvoTraDirectories.Instance;


            // Every old-release path is built from this prefix plus a version folder, so "ElvoTra
            // Suite 6.1" style folder names must match exactly, including the trailing space here.
            string progDataPath = ElvoTraDirectories.ElvoTraProgramDataPath + "ElvoTra Suite "; 
            // The 5.x and 6.x layouts keep common files under "Configs\Common Configs\". The
            // per-file subfolder, such as InternalSettings or Spectroscopy, is appended where each
            // target is built.
            string commonCfgVersionPath61 = progDataPath + @"6.1\Configs\Common Configs\";
            string commonCfgVersionPath60 = progDataPath + @"6.0\Configs\Common Configs\";
            string commonCfgVersionPath53 = progDataPath + @"5.3\Configs\Common Configs\";
            string commonCfgVersionPath52 = progDataPath + @"5.2\Configs\Common Configs\";
            string commonCfgVersionPath51 = progDataPath + @"5.1\Configs\Common Configs\";
            string commonCfgVersionPath50 = progDataPath + @"5.0\Configs\Common Configs\";

            // These are the per-version Instrumentation Service config roots. They serve most
            // service targets, including the wildcard folder copy.
            string isCfgPath61 = progDataPath + @"6.1\Configs\Instrumentation Service\";
            string isCfgPath60 = progDataPath + @"6.0\Configs\Instrumentation Service\";
            string isCfgPath53 = progDataPath + @"5.3\Configs\Instrumentation Service\";
            string isCfgPath52 = progDataPath + @"5.2\Configs\Instrumentation Service\";
            string isCfgPath51 = progDataPath + @"5.1\Configs\Instrumentation Service\";
            string isCfgPath50 = progDataPath + @"5.0\Configs\Instrumentation Service\";
			// The 4.1 layout has no Configs folder, so its path is built from a different
			// subfolder. It is only used for the Imaging Source camera settings.
			string service41Path = progDataPath + @"4.1" + @"\Service\";

            string wcCfgPath61 = progDataPath + @"6.1\Configs\ElvoTra Control\";
            string wcCfgPath60 = progDataPath + @"6.0\Configs\ElvoTra Control\";
            string wcCfgPath53 = progDataPath + @"5.3\Configs\ElvoTra Control\";
            string wcCfgPath52 = progDataPath + @"5.2\Configs\ElvoTra Control\";
            string wcCfgPath51 = progDataPath + @"5.1\Configs\ElvoTra Control\";
            string wcCfgPath50 = progDataPath + @"5.0\Configs\ElvoTra Control\";

            string mcCfgPath61 = progDataPath + @"6.1\Configs\Microscope Control\";
            string mcCfgPath60 = progDataPath + @"6.0\Configs\Microscope Control\";
            string mcCfgPath53 = progDataPath + @"5.3\Configs\Microscope Control\";
            string mcCfgPath52 = progDataPath + @"5.2\Configs\Microscope Control\";
            string mcCfgPath51 = progDataPath + @"5.1\Configs\Microscope Control\";
            string mcCfgPath50 = progDataPath + @"5.0\Configs\Microscope Control\";
            // The 4.1 Microscope Control source sits under its own application folder. Only the
            // single config file target lists it.
            string mcCfgPath41 = progDataPath + @"4.1" + @"\MicroscopeControlApp\";


            // This is the only single-file target with a 4.1 source. Sources run from 6.1 down to
            // 4.1; each carries a numeric version, a display name and the root folder to search.
            configuredList.Add(new UpdaterTargetSingleFile("Microscope Control Config", curDir.MicroscopeControlApp.ConfigFile,
			   new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", mcCfgPath61),
			   new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", mcCfgPath60),
			   new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", mcCfgPath53),
			   new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", mcCfgPath52),
			   new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", mcCfgPath51),
			   new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", mcCfgPath50),
			   new UpdaterSourceByRootFolder(41, "ElvoTra Suite 4.1", mcCfgPath41)));

			// Copies configuration subfolders whose names start with the configuration prefix into
			// the Microscope Control folder. Unlike the file above, it lists no 4.1 source.
			configuredList.Add(new UpdaterTargetWildCardFolders("Microscope Control Config Folders", curDir.MicroscopeControlApp.AdjustedPath, ElvoTraDirectories.ConfigurationPathPrefix + "*",
			   new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", mcCfgPath61),
			   new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", mcCfgPath60),
			   new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", mcCfgPath53),
			   new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", mcCfgPath52),
			   new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", mcCfgPath51),
			   new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", mcCfgPath50)));

            // The configuration selection file was kept under InternalSettings in every listed
            // version from 5.0 to 6.1.
            configuredList.Add(new UpdaterTargetSingleFile("Configuration Selection", curDir.ElvoTraConfigurationSelectionFile,
               new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", commonCfgVersionPath61 + @"InternalSettings\"),
               new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", commonCfgVersionPath60 + @"InternalSettings\"),
               new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", commonCfgVersionPath53 + @"InternalSettings\"),
               new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", commonCfgVersionPath52 + @"InternalSettings\"),
               new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", commonCfgVersionPath51 + @"InternalSettings\"),
               new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", commonCfgVersionPath50 + @"InternalSettings\")));

            configuredList.Add(new UpdaterTargetSingleFile("Controller Subsystems Config", curDir.Service.ConfigControllerSubsystemsFile,
               new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", isCfgPath61),
               new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", isCfgPath60),
               new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", isCfgPath53),
               new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", isCfgPath52),
               new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", isCfgPath51),
               new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", isCfgPath50)));

            // Only a 6.1 install is listed as a source for the piezo scanner config.
            configuredList.Add(new UpdaterTargetSingleFile("Piezo Scanner Config", curDir.Service.PiezoScannerConfigFile,
              new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", isCfgPath61)));

            // The CCD and spectrograph hardware targets list only 6.1, 6.0 and 5.3 as sources.
            configuredList.Add(new UpdaterTargetSingleFile("CCD Hardware Config", curDir.Service.Spectroscopy.CCDHardwareConfigurationFile,
               new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", isCfgPath61),
               new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", isCfgPath60),
               new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", isCfgPath53)));

            // Every file matching "CCDCameraSettings-*" in a source root is a candidate for the
            // camera settings folder.
            configuredList.Add(new UpdaterTargetWildCardFiles("CCD Camera Settings", curDir.Service.Spectroscopy.CameraSettingsPath, "CCDCameraSettings-*",
               new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", isCfgPath61),
               new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", isCfgPath60),
               new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", isCfgPath53)));

            configuredList.Add(new UpdaterTargetSingleFile("Spectrograph Hardware Config", curDir.Service.Spectroscopy.SpectrographHardwareConfigurationFile,
                new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", isCfgPath61),
                new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", isCfgPath60),
               new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", isCfgPath53)));

            // The calibration selection and calibration files come only from the Spectroscopy
            // subfolder of 6.1 and 6.0 common configs.
            configuredList.Add(new UpdaterTargetSingleFile("Spectrograph Calibration Selection", curDir.Service.Spectroscopy.CalibrationDefaultSettingsFile,
               new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", commonCfgVersionPath61 + @"Spectroscopy\"),
               new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", commonCfgVersionPath60 + @"Spectroscopy\")));

            configuredList.Add(new UpdaterTargetSingleFile("Spectrograph Calibration", curDir.Service.Spectroscopy.CurrentSpectrographCalibrationFile,
               new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", commonCfgVersionPath61 + @"Spectroscopy\"),
               new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", commonCfgVersionPath60 + @"Spectroscopy\")));

            // The "*" pattern takes every file in the old SpectrographCalibrations protocol
            // folder. That folder lies under Protocols, not Configs.
            configuredList.Add(new UpdaterTargetWildCardFiles("Spectrograph Calibration Protocols", curDir.Service.Spectroscopy.SpectrographCalibrationProtocolsPath, "*",
               new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", progDataPath + @"6.1\Protocols\SpectrographCalibrations\"),
               new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", progDataPath + @"6.0\Protocols\SpectrographCalibrations\")));

            configuredList.Add(new UpdaterTargetSingleFile("Falcon Video Config", curDir.Service.Video.ConfigFalconFile,
               new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", isCfgPath61),
               new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", isCfgPath60),
               new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", isCfgPath53),
               new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", isCfgPath52),
               new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", isCfgPath51),
               new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", isCfgPath50)));

            configuredList.Add(new UpdaterTargetSingleFile("Imaging Source Video Config", curDir.Service.Video.ConfigImagingSourceFile,
               new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", isCfgPath61),
               new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", isCfgPath60),
               new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", isCfgPath53),
               new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", isCfgPath52),
               new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", isCfgPath51),
               new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", isCfgPath50)));

            // Only the camera settings matching "ImagingSource_DefaultSettings-*" also accept the
            // 4.1 service folder as a source.
            configuredList.Add(new UpdaterTargetWildCardFiles("Imaging Source Camera Settings", curDir.Service.Video.AdjustedPath, "ImagingSource_DefaultSettings-*",
               new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", isCfgPath61),
               new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", isCfgPath60),
               new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", isCfgPath53),
               new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", isCfgPath52),
               new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", isCfgPath51),
               new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", isCfgPath50),
               new UpdaterSourceByRootFolder(41, "ElvoTra Suite 4.1", service41Path)));

            // Configuration-prefixed subfolders of the Instrumentation Service root are copied
            // into the current service folder for 5.0 through 6.1.
            configuredList.Add(new UpdaterTargetWildCardFolders("Service Config Folders", curDir.Service.AdjustedPath, ElvoTraDirectories.ConfigurationPathPrefix + "*",
               new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", isCfgPath61),
               new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", isCfgPath60),
               new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", isCfgPath53),
               new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", isCfgPath52),
               new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", isCfgPath51),
               new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", isCfgPath50)));

			// The hardware settings subfolders are taken only from 6.1. The .whd files in the next
			// target reach back to 5.0, and both targets write into the same hardware settings
			// path.
			configuredList.Add(new UpdaterTargetWildCardFolders("WC HardwareSettings Config Folders", ElvoTraDirectories.Instance.OriginalWCHardwareSettingsPath, ElvoTraDirectories.ConfigurationPathPrefix + "*",
             new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", wcCfgPath61 + @"HardwareSettings\")));
           
            configuredList.Add(new UpdaterTargetWildCardFiles("WC HardwareSettings", ElvoTraDirectories.Instance.OriginalWCHardwareSettingsPath, @"*.whd",
               new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", wcCfgPath61 + @"HardwareSettings\"),
               new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", wcCfgPath60 + @"HardwareSettings\"),
               new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", wcCfgPath53 + @"HardwareSettings\"),
               new UpdaterSourceByRootFolder(52, "ElvoTra Suite 5.2", wcCfgPath52 + @"HardwareSettings\"),
               new UpdaterSourceByRootFolder(51, "ElvoTra Suite 5.1", wcCfgPath51 + @"HardwareSettings\"),
               new UpdaterSourceByRootFolder(50, "ElvoTra Suite 5.0", wcCfgPath50 + @"HardwareSettings\")));
       
			// Global user masks come from UserDefaultsCommon in 6.1, 6.0 and 5.3.
			configuredList.Add(new UpdaterTargetSingleFile("Global User Masks", curDir.SpectralUserMasksFile,
				new UpdaterSourceByRootFolder(61, "ElvoTra Suite 6.1", commonCfgVersionPath61 + @"UserDefaultsCommon\"),
				new UpdaterSourceByRootFolder(60, "ElvoTra Suite 6.0", commonCfgVersionPath60 + @"UserDefaultsCommon\"),
				new UpdaterSourceByRootFolder(53, "ElvoTra Suite 5.3", commonCfgVersionPath53 + @"UserDefaultsCommon\")));

			// The service's IsUpgradedFile is the marker that stops this list from being offered
			// again once the process has completed.
			VersionUpdaterHelper.RunUpgradeProcess(configuredList, ElvoTraDirectories.Instance.Service.IsUpgradedFile);
			
			// This runs after the upgrade so that .whd files brought over from older versions are
			// seen first, and the default is only added when none arrived.
			copyDefaultHWSettingsIfNoFromUpgrades(curDir);
		}


		/// <summary>
		/// Puts the bundled HardwareSettings.whd into the hardware settings folder when that folder
		/// holds no .whd file. If the bundled file is absent, nothing happens.
		/// </summary>
		private static void copyDefaultHWSettingsIfNoFromUpgrades(ElvoTraDirectories aCurrent)
		{
			// Only the root of the hardware settings folder is listed, so .whd files in its
			// subfolders do not count.
			var fileList = FileLister.GetAllFileNames(aCurrent.OriginalWCHardwareSettingsPath, FileListMode.OnlyRootPath, null, default(System.Threading.CancellationToken), false);
			// The extension test ignores case, so a file named ".WHD" also counts.
			if (!fileList.Any(x => (x.EndsWithIgnoreCase(@".whd"))))
			{
				var sourcePathAndName = aCurrent.ElvoTraSuiteCommonFilesPath + @"ElvoTraControlSupport\Additional HardwareSettings\HardwareSettings.whd";

				if (File.Exists(sourcePathAndName))
				{
					// The folder may not exist yet on a fresh install, so it is created before
					// copying.
					Directory.CreateDirectory(aCurrent.OriginalWCHardwareSettingsPath);
					// The destination is joined by plain concatenation, so
					// OriginalWCHardwareSettingsPath must end with a separator.
					File.Copy(sourcePathAndName, aCurrent.OriginalWCHardwareSettingsPath + @"HardwareSettings.whd");
				}
			}
		}
	}
}
