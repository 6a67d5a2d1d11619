/*
 * Gives a thumbnail viewer control bindable thumbnail width and height and handles actions on
 * single thumbnails. Each handler takes the FileEntryVM from the DataContext of the element that
 * raised the event. It then opens that entry's file with its default program, starts a file drag
 * on a middle-button press, or puts the image and its file on the clipboard.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElvoTra.Base.ThumbnailImageViewer
{
    /// <summary>
    /// Interaktionslogik für ThumbnailViewerView.xaml
    /// </summary>
    public partial class ThumbnailViewerView
    {
        /// <summary>
        /// Registered as dependency properties so XAML can bind or style the size; both default to
        /// 200, and no value range is enforced.
        /// </summary>
        public static readonly DependencyProperty ThumbnailWidthProperty = DependencyProperty.Register(nameof(ThumbnailWidth), typeof(int), typeof(ThumbnailViewerView), new PropertyMetadata(200));

        public static readonly DependencyProperty ThumbnailHeightProperty = DependencyProperty.Register(nameof(ThumbnailHeight), typeof(int), typeof(ThumbnailViewerView), new PropertyMetadata(200));

        public ThumbnailViewerView()
        {
            this.InitializeComponent();
        }

        public int ThumbnailWidth
        {
            get
            {
                return (int)this.GetValue(ThumbnailWidthProperty);
            }
            set
            {
                this.SetValue(ThumbnailWidthProperty, value);
            }
        }

        public int ThumbnailHeight
        {
            get
            {
                return (int)this.GetValue(ThumbnailHeightProperty);
            }
            set
            {
                this.SetValue(ThumbnailHeightProperty, value);
            }
        }

        private void OpenStandardProgramMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws if the element's DataContext is not a FileEntryVM.
            var fileEntry = (FileEntryVM)((FrameworkElement)sender).DataContext;

            if (fileEntry.FileName == null)
                return;

            // A missing file is skipped with no message, unlike the null-name case in the other
            // handlers.
            if (File.Exists(fileEntry.FileName))
                ProcessHelper.StartProcessAndBringToFront(fileEntry.FileName, null);
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a middle-button press starts a drag; other buttons fall through and leave the
            // event unhandled.
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                var fileEntry = (FileEntryVM)((FrameworkElement)sender).DataContext;

                if (fileEntry.FileName == null)
                {
                    DialogHelper.ShowInformation("Image File not available", "ElvoTra Information", null);
                    return;
                }

                var data = new[] {fileEntry.FileName};
                // FileDrop takes an array of paths, here one, so drop targets get the file itself
                // rather than image data.
                var dataObj = new DataObject(DataFormats.FileDrop, data);
                DragDrop.DoDragDrop(this, dataObj, DragDropEffects.Copy);
            }
        }

        private void CopyImageFileToClipboardMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var fileEntry = (FileEntryVM)((FrameworkElement)sender).DataContext;

            if (fileEntry.FileName == null)
            {
                DialogHelper.ShowInformation("Image File not available", "ElvoTra Information", null);
                return;
            }

            ClipboardHelper.SetImageAndImageFileToClipboardShowException(fileEntry.FileName);
        }
    }
}
