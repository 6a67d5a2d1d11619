/*
 * Shows a multi-select image open dialog and remembers the folder of the first chosen file, so the
 * next dialog starts there. On cancel it returns null and keeps the remembered folder.
 */
using System.IO;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Import
{
    public class ImageFileNameSelector
    {
        private string? lastDirectory;

        public string[]? GetFileNamesOrNull()
        {
            var fileNames = OpenFileDialog.ShowAndGetMultipleFileNameOrNull("Open Image", FileFilters.Images_DotNetSupported, lastDirectory);
            if (fileNames != null)
            {
                lastDirectory = Path.GetDirectoryName(fileNames[0]);
                return fileNames;
            }
            return null;
        }
    }
}
