/*
 * Represents one image in the thumbnail and detail views: a file on disk (FileName set) or an
 * image from a ZIP archive (FileName null, thumbnail supplied). The constructor used decides the
 * kind, and the rest of the viewer branches on whether FileName is null.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace ElvoTra.Base.ThumbnailImageViewer
{
    public class FileEntryVM : VMBase
    {
        public readonly string FileNameInZIP;
        public readonly string FileName;

        public FileEntryVM(string aFilename, string aCaption)
        {
            FileName = aFilename;
            Caption = aCaption;
            var directoryPath = FileHelper.GetDirectoryNameOrThrow(FileName);
            var directoryName = FileHelper.GetLastDirectoryNames(directoryPath, 2);
            // Joins GetLastDirectoryNames(directory, 2) with the bare file name to form the
            // caption shown in the detail view.
            DetailCaption = directoryName + "\\" + Path.GetFileName(FileName);
        }
        /// <summary>
        /// ZIP entries have no directory path, so their caption doubles as DetailCaption.
        /// </summary>
        public FileEntryVM(BitmapImage aImage, string aFileNameInZIP, string aCaption)
        {
            Caption = aCaption;
            DetailCaption = aCaption;
            ThumbnailImage = aImage;
            FileNameInZIP = aFileNameInZIP;
        }

        public string Caption { get; }
        public string DetailCaption { get; }

        public ActionCommand<string> DefineAsSystemGalleryImageCommand { get; set; }

        private BitmapSource thumbnailImage = null;
        public BitmapSource ThumbnailImage
        {
            get => thumbnailImage;
            set
            {
                if (this.thumbnailImage != value)
                {
                    thumbnailImage = value;
                    PropChanged(nameof(ThumbnailImage));
                }
            }
        }

    }
}
