/*
 * Imitates a project save without any COM call. Each save waits one second, then records when it
 * ran, that it ran and with which mode, raising change notifications for a display.
 */
using System;
using System.Threading.Tasks;
using ElvoTra.Base;

namespace ElvoTra.COM
{
    public class ProjectSaverDummy : VMBase, IProjectSaver
    {
        private bool isSaved;
        private DateTime timeStamp;
        private ProjectSaverModes projectSaverStoreModes;

        /// <summary>
        /// Each setter notifies only when the value really changes. A second save with the same
        /// mode therefore raises no IsSaved or mode notification, but does raise a new TimeStamp
        /// one.
        /// </summary>
        public bool IsSaved
        {
            get => isSaved;
            set
            {
                if (isSaved != value)
                {
                    isSaved = value;
                    PropChanged("IsSaved");
                }
            }
        }

        public DateTime TimeStamp
        {
            get => timeStamp;
            set
            {
                if (timeStamp != value)
                {
                    timeStamp = value;
                    PropChanged("TimeStamp");
                }
            }
        }

        public ProjectSaverModes ProjectSaverStoreModes
        {
            get => projectSaverStoreModes;
            set
            {
                if (projectSaverStoreModes != value)
                {
                    projectSaverStoreModes = value;
                    PropChanged("ProjectSaverStoreModes");
                }
            }
        }

        public async Task SaveProject(ProjectSaverSettings aProjectSaverSettings)
        {
            await Task.Delay(1000);
            TimeStamp = DateTime.Now;
            IsSaved = true;
            ProjectSaverStoreModes = aProjectSaverSettings.SaveMode;
        }
    }
}
