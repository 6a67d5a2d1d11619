/*
 * View model for a list of image file entries, with commands to open and delete an entry.
 * ImageEntries raises a change notification only when a different list instance is assigned, so
 * adding to or removing from the current list notifies nothing.
 */
using System.Collections.Generic;

namespace ElvoTra.Base.ThumbnailImageViewer
{
    public class ThumbnailViewerVM : VMBase
    {
        private List<FileEntryVM> imageEntries = new List<FileEntryVM>();

        public List<FileEntryVM> ImageEntries
        {
            get { return imageEntries; }
            set 
            {
                if (imageEntries != value)
                {
                    imageEntries = value;
                    PropChanged(nameof(ImageEntries));
                }
            }
        }

        public ActionCommand<FileEntryVM> OpenImageCommand { get; set; }
        public ActionCommand<FileEntryVM> DeleteImageCommand { get; set; }

    }
}
