/*
 * Writes a project's auto-save settings into five COM parameters under
 * UserParameters|AutoSaveProject. The constructor looks the parameters up once and keeps them in a
 * list. Configure holds a lock over that whole list while it writes, in order, the file counter,
 * the overwrite mode, the directory mode, and the folder and file name. A missing folder or file
 * name raises NoProjectFilePathException from inside the lock.
 */
using System.Collections.Generic;
using System.IO;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public class ConfigureProjectSaver : IConfigureProjectSaver
    {
        private readonly IWITecControlParameterLocker parameterLocker;
        private readonly ICOMStringParameter fileNameCOMParameter;
        private readonly ICOMEnumParameter directoryModeCOMParameter;
        private readonly ICOMStringParameter startDirectoryCOMParameter;
        private readonly ICOMEnumParameter overwriteModeCOMParameter;
        private readonly ICOMIntParameter fileNumberCOMParameter;
        /// <summary>
        /// Holds the same five parameters as the fields, so that Configure can lock them together.
        /// </summary>
        private readonly List<ICOMParameter> parameters;

        public ConfigureProjectSaver(IWITecControlParameters aComParameters,
            IWITecControlParameterLocker aParameterLocker)
        {
            parameterLocker = aParameterLocker;
            fileNameCOMParameter =
                aComParameters.GetStringParameter("UserParameters|AutoSaveProject|FileName");
            directoryModeCOMParameter =
                aComParameters.GetEnumParameter("UserParameters|AutoSaveProject|DirectoryMode");
            startDirectoryCOMParameter =
                aComParameters.GetStringParameter("UserParameters|AutoSaveProject|StartDirectory");
            overwriteModeCOMParameter =
                aComParameters.GetEnumParameter("UserParameters|AutoSaveProject|OverwriteMode");
            fileNumberCOMParameter =
                aComParameters.GetIntParameter("UserParameters|AutoSaveProject|FileNumber");

            parameters = createComParametersList();
        }

        public void Configure(ConfigureProjectSaverSettings aSettings)
        {
            // The lock is released when the using block ends, even if a write or a name check
            // throws.
            using (parameterLocker.LockParameters(parameters))
            {
                setFileCounter(aSettings.ResetFileCounter);
                setProjectOverrideMode(aSettings.NeverOverride);
                setDirectoryModeToNoAdditionalDirectory();
                setFileAndFolderNameIfAny(aSettings.FolderName, aSettings.FileName);
            }
        }

        /// <summary>
        /// Writes only when a reset is requested; otherwise the counter keeps its current value.
        /// </summary>
        private void setFileCounter(bool aIsResetFileCounter)
        {
            if (aIsResetFileCounter)
            {
                resetFileCounterToOne();
            }
        }


        /// <summary>
        /// NeverOverride true writes 0 to the overwrite mode enum, and false writes 1.
        /// </summary>
        private void setProjectOverrideMode(bool aIsNeverOverride)
        {
            if (aIsNeverOverride)
            {
                overwriteModeCOMParameter.SetValue(0);
            }
            else
            {
                overwriteModeCOMParameter.SetValue(1);
            }
        }

        private void setDirectoryModeToNoAdditionalDirectory()
        {
            directoryModeCOMParameter.SetValue(0);
        }

        private void resetFileCounterToOne()
        {
            fileNumberCOMParameter.SetValue(1);
        }

        /// <summary>
        /// Configure calls this after the counter and mode writes, so a missing name throws with
        /// those values already written. The folder is checked before the file, so when both are
        /// empty the folder message is raised.
        /// </summary>
        private void setFileAndFolderNameIfAny(string aFolderName, string aFileName)
        {
            throwIfFolderNameNotSet(aFolderName);
            throwIfFileNameNotSet(aFileName);
            // Only the bare name is kept: for example, sub\run.wip becomes run.
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(aFileName);
            startDirectoryCOMParameter.SetValue(aFolderName);
            fileNameCOMParameter.SetValue(fileNameWithoutExtension);
        }

        private static void throwIfFileNameNotSet(string fileName)
        {
            // IsNullOrWhiteSpace treats null, empty and blank strings alike.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new NoProjectFilePathException("Please set a project file name!");
            }
        }

        private static void throwIfFolderNameNotSet(string aFolderName)
        {
            if (string.IsNullOrWhiteSpace(aFolderName))
            {
                throw new NoProjectFilePathException("No destination folder selected for the Project file");
            }
        }

        private List<ICOMParameter> createComParametersList()
        {
            return new List<ICOMParameter>()
            {
                fileNameCOMParameter,
                directoryModeCOMParameter,
                startDirectoryCOMParameter,
                overwriteModeCOMParameter,
                fileNumberCOMParameter
            };
        }
    }
}
