using System;
using System.IO;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout
{
    /// <summary>
    /// The file of the open project and whether it has unsaved changes. A new project is untitled until
    /// it is saved; a cleared project has neither file nor title.
    /// </summary>
    public class ProjectFileInfoVM : VMBase
    {
        public string FullFileName { get; private set; }

        public bool IsUntitled { get; private set; }

        public bool ProjectChanged { get; private set; }

        /// <summary>
        /// Raised after every change of the file, the title or the changed mark.
        /// </summary>
        public event Action OnChanged;

        /// <summary>
        /// The name shown for the project, with "*" while changes are unsaved.
        /// </summary>
        public string DisplayFileNameWithChanged => (IsUntitled ? "Untitled" : Path.GetFileName(FullFileName ?? "")) + (ProjectChanged ? "*" : "");

        public void SetNoFileName() => set(null, false, false);

        public void SetUntitled() => set(null, true, false);

        public void SetFileName(string aFullFileName) => set(aFullFileName, false, false);

        public void ProjectHasChanged() => set(FullFileName, IsUntitled, true);

        private void set(string aFullFileName, bool aIsUntitled, bool aProjectChanged)
        {
            FullFileName = aFullFileName;
            IsUntitled = aIsUntitled;
            ProjectChanged = aProjectChanged;
            Changed(nameof(FullFileName));
            Changed(nameof(IsUntitled));
            Changed(nameof(ProjectChanged));
            Changed(nameof(DisplayFileNameWithChanged));
            OnChanged?.Invoke();
        }
    }
}
