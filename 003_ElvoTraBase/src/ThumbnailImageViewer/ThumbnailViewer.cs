/*
 * Holds the entry list for a thumbnail grid and forwards delete and open requests to the
 * OnDeleteImage and OnOpenImage callbacks set by the owner. Each command is disabled while its
 * callback is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvoTra.Base.ThumbnailImageViewer
{
    public class ThumbnailViewer
    {
        public ThumbnailViewerVM VM { get; } = new ThumbnailViewerVM();

        public Func<FileEntryVM, bool> OnDeleteImage;
        public Action<FileEntryVM> OnOpenImage;

        public ThumbnailViewer(IEnumerable<FileEntryVM> aEntries)
        {
            VM.ImageEntries = aEntries.ToList();

            VM.DeleteImageCommand = new ActionCommand<FileEntryVM>(aImage =>
            {
                // The entry leaves the grid only if the callback reports success, and the list is
                // replaced by a filtered copy.
                if (this.OnDeleteImage.Invoke(aImage))
                {
                    VM.ImageEntries = VM.ImageEntries.Where(x => x != aImage).ToList();
                }
            }, aImage => OnDeleteImage != null);
            VM.OpenImageCommand = new ActionCommand<FileEntryVM>(aImage => OnOpenImage.Invoke(aImage), aImage => OnOpenImage != null);
        }

        /// <summary>
        /// Lets the owner drop an entry deleted elsewhere without going through OnDeleteImage.
        /// </summary>
        public void RemoveImageFromVM(FileEntryVM aImageToDelete)
        {
            VM.ImageEntries = VM.ImageEntries.Where(x => x != aImageToDelete).ToList();
        }
    }
}
