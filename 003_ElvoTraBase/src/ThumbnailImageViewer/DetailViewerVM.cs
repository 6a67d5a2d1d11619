/*
 * Holds the bindable state of the detail view: entry list and selection, displayed bitmap, loading
 * flag, edit permission, on-screen rotation angle and the commands that DetailViewer assigns.
 * Setters raise notifications only when the value actually changes. A change of SelectedEntry also
 * raises OnSelectedEntryChanged, which DetailViewer uses to load the next image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ElvoTra.Base.ThumbnailImageViewer
{
    public class DetailViewerVM : VMBase
    {
        private List<FileEntryVM> entries = new List<FileEntryVM>();
        public ActionCommand OpenWithStandardProgramCommand { get; set; }
        public ActionCommand DeleteImageCommand { get; set; }
        public ActionCommand RotateImageLeftCommand { get; set; }
        public ActionCommand RotateImageRightCommand { get; set; }
        public ActionCommand SaveImageCommand { get; set; }
        public ActionCommand CopyImageToClipboardCommand { get; set; }
        public ActionCommand PreviousImageCommand { get; set; }
        public ActionCommand NextImageCommand { get; set; }
        /// <summary>
        /// Set by the view and invoked by DetailViewer each time a new image is shown; while it is
        /// null, no zoom reset happens.
        /// </summary>
        public Action ZoomOutToView;

        /// <summary>
        /// One-based position for display: with three entries and the second selected it gives 2.
        /// It gives 0 when nothing is selected or the selection isn't in the list, since IndexOf
        /// returns -1.
        /// </summary>
        public int SelectedEntryIndex => Entries != null && SelectedEntry != null ? Entries.IndexOf(SelectedEntry) + 1 : 0;
        public List<FileEntryVM> Entries
        {
            get => entries;
            set
            {
                // Compared by reference, so only a different list object raises notifications.
                if (this.entries != value)
                {
                    this.entries = value;
                    PropChanged(nameof(Entries));
                    // SelectedEntryIndex depends on the list, so it is refreshed as well.
                    Changed(nameof(SelectedEntryIndex));
                }
            }
        }

        public event Action OnSelectedEntryChanged;

        private FileEntryVM selectedEntry;

        public FileEntryVM SelectedEntry
        {
            get => selectedEntry;
            set
            {
                if (this.selectedEntry != value)
                {
                    // Null is replaced by the first entry, so the selection can't be cleared while
                    // entries exist; on an empty list First() throws InvalidOperationException.
                    if(value == null)
                    {
                        value = Entries.First();
                    }
                    this.selectedEntry = value;
                    PropChanged(nameof(SelectedEntry));
                    Changed(nameof(SelectedEntryIndex));
                    // Raised after the notifications, so handlers already see the new selection.
                    OnSelectedEntryChanged?.Invoke();
                }
            }
        }

        private BitmapSource image;
        public BitmapSource Image
        {
            get => image;
            set
            {
                if (this.image != value)
                {
                    this.image = value;
                    PropChanged(nameof(Image));
                    GC.Collect();// to free some memory and release unmanaged resources quickly
                }
            }
        }

        private bool loading;
        public bool Loading
        {
            get => loading;
            set
            {
                if (loading != value)
                {
                    loading = value;
                    PropChanged(nameof(Loading));
                }
            }
        }

        private bool allowChangeImage;
        public bool AllowChangeImage
        {
            get => allowChangeImage;
            set
            {
                if (allowChangeImage != value)
                {
                    allowChangeImage = value;
                    PropChanged(nameof(AllowChangeImage));
                }
            }
        }

        /// <summary>
        /// Degrees, changed by DetailViewer in steps of plus or minus 90 and never normalised to
        /// 0..360.
        /// </summary>
        private double rotationAngle;
        public double RotationAngle
        {
            get => rotationAngle;
            set
            {
                if (rotationAngle != value)
                {
                    rotationAngle = value;
                    PropChanged(nameof(RotationAngle));
                }
            }
        }

    }
}
