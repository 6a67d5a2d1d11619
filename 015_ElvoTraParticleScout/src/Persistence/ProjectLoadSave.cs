/*
 * Links the project file dialogs to the persistence code: the file name selector supplies paths
 * for the project extension, and the save and load methods run ParticleProjectPersistence on a
 * file stream inside a progress task. Loading returns the chosen path together with the loaded
 * data, so callers get both from one result.
 */
using System.IO;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;
using ElvoTra.ParticleScout.Helper;

namespace ElvoTra.ParticleScout.Persistence
{
    class ProjectLoadSave
    {
        private readonly LoadSaveFileNameSelector fileNameSelector;

        public ProjectLoadSave()
        {
            fileNameSelector = new LoadSaveFileNameSelector("ElvoTra ParticleScout Project", ParticleProjectPersistence.ParticleScoutFileExtensionWithoutPoint);
        }

        public string GetSaveFileNameOrNull()
        {
            return fileNameSelector.GetSaveFileNameOrNull();
        }

        public void SaveProjectWithProgress(IProjectData data, string aFileName)
        {
            ProgressHelper.ShowRunTask("Saving Particle Project", () =>
                {
                    // File.Create creates the file or overwrites an existing one, and the using
                    // block closes the stream even when saving throws.
                    using (FileStream stream = File.Create(aFileName))
                    {
                        ParticleProjectPersistence.SaveProject(stream, data);
                    }
                });
        }

        public string GetOpenFileName()
        {
            return fileNameSelector.GetOpenFileNameOrNull();
        }

        public ProjectLoadResult LoadProjectWithProgress(string aFileName)
        {
            var project = ProgressHelper.ShowRunTask("Loading Particle Project", () =>
            {
                // aFileName must be non-null, so a null from GetOpenFileName has to be handled
                // before this call.
                using (FileStream stream = File.OpenRead(aFileName))
                {
                    return ParticleProjectPersistence.LoadProject(stream);
                }
            });

            return new ProjectLoadResult(aFileName, project);
        }

        public class ProjectLoadResult
        {
            public ProjectLoadResult(string aFileName, IProjectData aProjectData)
            {
                FileName = aFileName;
                ProjectData = aProjectData;
            }

            public string FileName { get; }
            public IProjectData ProjectData { get; }
        }
    }
}
