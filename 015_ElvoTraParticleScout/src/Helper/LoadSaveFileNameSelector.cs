/*
 * Asks the user for a file to open or save through dialogs filtered to one format, and remembers
 * the folder of the last chosen file so that the next dialog of either kind starts there. Both
 * methods return null when the dialog yields no name and leave the remembered folder unchanged.
 */
using System.IO;
using System.Windows;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Helper
{
    public class LoadSaveFileNameSelector
    {
        /// <summary>
        /// Null until a file has been chosen. It is passed as the starting folder to both dialogs.
        /// </summary>
        private string lastDirectory;
        private readonly string fileFormatName;
        private readonly string extension;

        public LoadSaveFileNameSelector(string aFileFormatName, string aExtension)
        {
            this.fileFormatName = aFileFormatName;
            this.extension = aExtension;
        }


        public string GetOpenFileNameOrNull()
        {
            // Label text before the bar and pattern after it: for format "Image" and extension
            // "png" this gives "Image (*.png)|*.png".
            var filter = this.fileFormatName + " (*." + this.extension + ")|*." + this.extension;
            string name = OpenFileDialog.ShowAndGetFileNameOrNull("Open File", filter, this.lastDirectory);
            if (name != null)
            {
                this.lastDirectory = Path.GetDirectoryName(name);
                return name;
            }

            return null;
        }

        public string GetSaveFileNameOrNull()
        {
            var filter = this.fileFormatName + " (*." + this.extension + ")|*." + this.extension;
            string name = SaveFileDialog.ShowAndGetFileNameOrNull("Save", filter, this.lastDirectory);
            if (name != null)
            {
                this.lastDirectory = Path.GetDirectoryName(name);
                return name;
            }

            return null;
        }
    }
}
