/*
 * Saves the control program's project by setting its store mode and firing the store trigger,
 * while holding a lock on the three parameters involved. Saving into the current file switches
 * file counter incrementing off while the trigger runs and sets it to true afterwards.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvoTra.COM.Client;

namespace ElvoTra.COM
{
    public class ProjectSaver : IProjectSaver
    {
        private readonly IWITecControlParameterLocker parameterLocker;
        private readonly ICOMTriggerParameter saveProjectCOM;
        private readonly ICOMEnumParameter storeModeCOM;
        private readonly ICOMBoolParameter incrementFileCounterCOM;
        private readonly List<ICOMParameter> parameters;

        public ProjectSaver(IWITecControlParameters aComParameters,
            IWITecControlParameterLocker aParameterLocker)
        {
            parameterLocker = aParameterLocker;
            saveProjectCOM = aComParameters.GetTriggerParameter("UserParameters|AutoSaveProject|StoreProject");
            storeModeCOM = aComParameters.GetEnumParameter("UserParameters|AutoSaveProject|StoreMode");
            incrementFileCounterCOM =
                aComParameters.GetBoolParameter("UserParameters|AutoSaveProject|IncrementFileCounter");
            parameters = createComParametersList();
        }

        private List<ICOMParameter> createComParametersList()
        {
            return new List<ICOMParameter>()
            {
                saveProjectCOM,
                storeModeCOM,
                incrementFileCounterCOM
            };
        }

        public async Task SaveProject(ProjectSaverSettings aSettings)
        {
            // The await sits inside the using block, so the lock is held until the trigger has
            // finished.
            using (parameterLocker.LockParameters(parameters))
            {
                int storeMode = toStoreModeInt(aSettings.SaveMode);
                storeModeCOM.SetValue(storeMode);
                // Only this mode touches the increment flag; other modes leave it unchanged.
                if (aSettings.SaveMode == ProjectSaverModes.SaveInCurrentFile)
                {
                    incrementFileCounterCOM.SetValue(false);
                }

                try
                {
                    // The trigger runs on the thread pool, while the mode writes before it run on
                    // the caller's thread.
                    await Task.Run(() => { saveProjectCOM.ExecuteTrigger(); });
                }
                finally
                {
                    // Restores incrementing afterwards, also when the trigger throws.
                    if (aSettings.SaveMode == ProjectSaverModes.SaveInCurrentFile)
                    {
                        incrementFileCounterCOM.SetValue(true);
                    }
                }
            }
        }

        /// <summary>
        /// SaveAndClear maps to 1, and every other mode, SaveInCurrentFile included, maps to 0.
        /// </summary>
        private static int toStoreModeInt(ProjectSaverModes aStoreMode)
        {
            if (aStoreMode == ProjectSaverModes.SaveAndClear)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
