/*
 * Drives a single-image detail view over a list of FileEntryVM entries and wires every
 * DetailViewerVM command to a private handler. Changing VM.SelectedEntry by navigation, deletion
 * or saving raises OnSelectedEntryChanged. That event runs newImageInit, which resets rotation,
 * zooms out and loads the new image on a worker thread. Rotation stays on screen only until
 * saveImage rewrites the file with the net quarter turns. Deleting an entry and closing the view
 * are handed to the owner through the OnDeleteImage and OnCloseRequest events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ElvoTra.Base.ThumbnailImageViewer
{
    public class DetailViewer
    {
        /// <summary>
        /// Net clockwise quarter turns shown on screen, kept in 0..3; it selects the RotateFlipType
        /// used when saving, and 0 means there is nothing to save.
        /// </summary>
        private int rotateRightCount = 0;
        /// <summary>
        /// Background load started by loadImageOrUseThumbnail; it is non-null while that load runs,
        /// so a following load waits for it first.
        /// </summary>
        private Task loadingTask;

        public DetailViewerVM VM { get; } = new DetailViewerVM();

        public DetailViewer(List<FileEntryVM> aEntries, FileEntryVM aSelectedEntry)
        {
            if (!aEntries.Contains(aSelectedEntry))
            {
                throw new ArgumentException("SelectedEntry not in Entries list");
            }

            // Delete is offered only while entries remain and an owner has subscribed to
            // OnDeleteImage, since that handler performs the actual removal.
            VM.DeleteImageCommand = new ActionCommand(() => deleteImage(),
                () => VM.Entries.Count > 0 && OnDeleteImage != null);
            VM.OpenWithStandardProgramCommand = new ActionCommand(() => ProcessHelper.StartProcessAndBringToFront(VM.SelectedEntry.FileName), 
                () => VM.SelectedEntry?.FileName != null );
            VM.RotateImageLeftCommand = new ActionCommand(() => rotateLeft());
            VM.RotateImageRightCommand = new ActionCommand(() => rotateRight());
            // Saving needs AllowChangeImage (switched on by the owner through AllowChangeImage())
            // and a pending rotation; rotateRightCount stays in 0..3, so the modulo is non-zero
            // exactly when a turn is pending.
            VM.SaveImageCommand = new ActionCommand(() => saveImage(), 
                () => VM.AllowChangeImage && rotateRightCount % 4 != 0);
            VM.CopyImageToClipboardCommand = new ActionCommand(() => copyToClipboard());
            VM.PreviousImageCommand = new ActionCommand(() => previousImage());
            VM.NextImageCommand = new ActionCommand(() => nextImage());
            // Subscribed before Entries and SelectedEntry are assigned below, so assigning the
            // initial selection already triggers the first image load.
            VM.OnSelectedEntryChanged += () => newImageInit();
            
            VM.Entries = aEntries;
            VM.SelectedEntry = aSelectedEntry;
        }

        public event Action OnCloseRequest;

        public event Func<FileEntryVM, bool> OnDeleteImage;

        public void AllowChangeImage()
        {
            VM.AllowChangeImage = true;
        }

        private void deleteImage()
        {
            if (VM.Entries == null || VM.SelectedEntry == null)
            {
                return;
            }
            // A missing handler counts as a failed delete and leaves the list untouched; true from
            // the handler means the entry should leave the view.
            var deleteSuccessful = OnDeleteImage?.Invoke(VM.SelectedEntry) ?? false;
            if (!deleteSuccessful)
            {
                return;
            }

            // Deleting the only remaining entry asks the owner to close the viewer instead of
            // leaving an empty list.
            if (VM.Entries.Count == 1)
            {
                OnCloseRequest?.Invoke();
                return;
            }

            // The index is taken before filtering, so the neighbour that moves into the same slot
            // becomes the new selection. With [A,B,C], deleting B keeps index 1 and selects C;
            // deleting C gives index 2, clamped to 1, which selects B.
            int index = VM.Entries.IndexOf(VM.SelectedEntry);

            List<FileEntryVM> newEntries = VM.Entries.Where(x => x != VM.SelectedEntry).ToList();
            if(index > newEntries.Count - 1)
            {
                index = newEntries.Count - 1;
            }
            // A new list object is assigned, so the Entries setter sees a different reference and
            // raises its notifications.
            VM.Entries = newEntries;
            VM.SelectedEntry = VM.Entries[index];
            newImageInit();
        }

        private void nextImage()
        {
            if (VM.SelectedEntry == null)
            {
                return;
            }
            var index = VM.Entries.IndexOf(VM.SelectedEntry);
            // Navigation stops at either end of the list instead of wrapping around.
            if (index == VM.Entries.Count - 1)
            {
                return;
            }
            index++;
            VM.SelectedEntry = VM.Entries[index];
        }

        private void previousImage()
        {
            if (VM.SelectedEntry == null)
            {
                return;
            }
            var index = VM.Entries.IndexOf(VM.SelectedEntry);
            if (index == 0)
            {
                return;
            }
            index--;
            VM.SelectedEntry = VM.Entries[index];
        }

        private void newImageInit()
        {
            // Rotation and zoom belong to the previously shown image, so they are cleared before
            // the next one appears.
            resetRotation();
            VM.ZoomOutToView?.Invoke();
            GC.Collect();// to free some memory and release unmanaged resources quickly

            loadImageOrUseThumbnail();
        }

        /// <summary>
        /// async void, so callers don't wait for the load; any load still in progress is awaited
        /// before a new one starts.
        /// </summary>
        private async void loadImageOrUseThumbnail()
        {
            if (loadingTask != null)
            {
                // Wait for previous loading task to finish (max 1 loading task)
                await loadingTask;
            }

            if (VM.SelectedEntry != null)
            {
                if (VM.SelectedEntry.FileName != null)
                {

                    var aFileName = VM.SelectedEntry.FileName;
                    // The file name is captured in a local so the worker uses the entry selected
                    // now. ImageLoader freezes the bitmaps it returns, which lets one built on the
                    // worker thread be shown by the view.
                    loadingTask = Task.Run(() =>
                    {
                        VM.Image = ImageLoader.CreateImage(aFileName);
                    });
                    // Loading is raised only on this worker path; ZIP entries below get their
                    // thumbnail at once.
                    VM.Loading = true;
                    await loadingTask;
                    VM.Loading = false;
                    loadingTask = null;
                }
                else
                {
                    // Entries without a file name come from a ZIP archive and have only their
                    // in-memory thumbnail to show.
                    VM.Image = VM.SelectedEntry.ThumbnailImage;
                }
            }
            else
            {
                VM.Image = null;
            }
        }

        private void copyToClipboard()
        {
            if (VM.SelectedEntry == null)
            {
                return;
            }
            if (VM.SelectedEntry.FileName != null)
            {
                // For files the image is decoded at full size from disk behind a progress dialog
                // instead of reusing VM.Image; entries without a file fall back to the image
                // currently displayed.
                Clipboard.SetImage(ProgressHelper.ShowRunTask("Loading Image to Clipboard ... ", 
                          () => new BitmapImage(new Uri(VM.SelectedEntry.FileName))));
            }
            else
            {
                if (VM.Image != null)
                {
                    Clipboard.SetImage(VM.Image);
                }
            }
        }

        private void saveImage()
        {
            if (rotateRightCount == 0)
            {
                return;
            }

            if(VM.SelectedEntry?.FileName == null)
            {
                return;
            }

            // Example: one rotateLeft from 0 sets rotateRightCount to 3, which saves as
            // Rotate270FlipNone, that is 90 degrees counter-clockwise.
            System.Drawing.RotateFlipType rotateFlipType = System.Drawing.RotateFlipType.RotateNoneFlipNone;
            if (rotateRightCount == 1)
            {
                rotateFlipType = System.Drawing.RotateFlipType.Rotate90FlipNone;
            }
            else if (rotateRightCount == 2)
            {
                rotateFlipType = System.Drawing.RotateFlipType.Rotate180FlipNone;
            }
            else if (rotateRightCount == 3)
            {
                rotateFlipType = System.Drawing.RotateFlipType.Rotate270FlipNone;
            }

            var success = rotateImageAndSave(VM.SelectedEntry.FileName, rotateFlipType);
            if (success)
            {
                // The selection is moved away and back so the rewritten file is reloaded. The VM
                // setter substitutes Entries.First() for null, each actual change raises
                // OnSelectedEntryChanged, and resetRotation clears the on-screen angle now baked
                // into the file.
                var selectedEntryBackup = VM.SelectedEntry;
                VM.SelectedEntry = null;
                resetRotation();
                VM.SelectedEntry = selectedEntryBackup;
            }
            
        }

        private void resetRotation()
        {
            VM.RotationAngle = 0;
            rotateRightCount = 0;
        }

        /// <summary>
        /// RotationAngle grows without bound (450 after five right turns) while rotateRightCount
        /// wraps from 3 to 0, so only the counter holds the net orientation.
        /// </summary>
        private void rotateRight()
        {
            VM.RotationAngle += 90;
            if (rotateRightCount == 3)
            {
                rotateRightCount = 0;
            }
            else
            {
                rotateRightCount++;
            }
        }

        /// <summary>
        /// The counter wraps from 0 to 3, making one left turn equal to three right turns;
        /// RotationAngle may become negative.
        /// </summary>
        private void rotateLeft()
        {
            VM.RotationAngle -= 90;
            if (rotateRightCount == 0)
            {
                rotateRightCount = 3;
            }
            else
            {
                rotateRightCount--;
            }
        }

        private bool rotateImageAndSave(string aFileName, System.Drawing.RotateFlipType aRotateFlipType)
        {
            bool success = false;
            try
            {
                // success is set only at the end of the closure, so it stays false if reading,
                // encoding or writing throws.
                ProgressHelper.ShowRunTask("Rotating and Saving Image", () =>
                {
                    // The encoded bytes are buffered and written only after the using blocks
                    // dispose the source image, because System.Drawing.Image.FromFile keeps the
                    // file locked until it is disposed.
                    byte[] rotatedImageBytes;
                    using (System.Drawing.Image imageTMP = System.Drawing.Image.FromFile(aFileName))
                    using (var rotatedImageStream = new System.IO.MemoryStream())
                    {
                        imageTMP.RotateFlip(aRotateFlipType);
                        // The pixels are now physically rotated, and ImageLoader applies EXIF
                        // rotation on load, so the orientation tag is reset to keep the image from
                        // turning a second time.
                        ExifHelper.SetEXIFOrientation(imageTMP, EXIFOrientation.Horizontal);
                        // The result is always encoded as JPEG, whatever the file's original
                        // format.
                        imageTMP.Save(rotatedImageStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                        rotatedImageBytes = rotatedImageStream.ToArray();
                    }
                    System.IO.File.WriteAllBytes(aFileName, rotatedImageBytes);
                    success = true;
                });
            }
            catch (OutOfMemoryException e)
            {
                // System.Drawing reports unsupported or mismatched image data as
                // OutOfMemoryException, so this case is explained to the user as a renamed file
                // suffix.
                DialogHelper.ShowError("Error saving the image.\n" +
                                       "Did you rename the image file name suffix?\n" +
                                       "If yes, please undo that and instead convert the image.", 
                                       "ElvoTra Error", e.ToString());
            }
            catch (Exception e)
            {
                // Every other exception is passed to FileExceptionHandler; if that call returns,
                // success is still false.
                FileExceptionHandler.HandleAndShowFileExceptionOrRethrow(e, "Error saving rotated image");
            }
            return success;
        }
    }


}
