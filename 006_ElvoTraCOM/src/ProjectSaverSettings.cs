/*
 * Immutable holder of the save mode passed to SaveProject.
 */
namespace ElvoTra.COM
{
    public class ProjectSaverSettings
    {
        public ProjectSaverSettings(ProjectSaverModes aSaveMode)
        {
            SaveMode = aSaveMode;
        }

        public ProjectSaverModes SaveMode { get; }
    }
}
