/*
 * Ties a zoomable image view to its view model: on each data context change it clears the old
 * model's ZoomOutToView callback, gives the new model one that resets zoomBorder, and resets the
 * zoom. Ctrl plus middle-click drags the selected entry's file out as a copy.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ElvoTra.Base.ThumbnailImageViewer
{
    /// <summary>
    /// Interaction logic for DetailViewerView.xaml
    /// </summary>
    public partial class DetailViewerView : UserControl
    {
        public DetailViewerView()
        {
            InitializeComponent();
            // The old model is unhooked so it can no longer reset this control.
            DataContextChanged += (s, e) => updateDataContext(e.OldValue);
            updateDataContext(null);
        }

        private void updateDataContext(object aOldValue)
        {
            if (aOldValue is DetailViewerVM oldModel)
            {
                oldModel.ZoomOutToView = null;
            }

            // A context that is null or of another type gets no callback.
            if (!(DataContext is DetailViewerVM model))
                return;

            model.ZoomOutToView = () =>
            {
                zoomBorder.Reset();
            };

            zoomBorder.Reset();
        }

        private void image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                if(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // A missing entry gives a null filename, so no drag starts.
                    var filename = ((DetailViewerVM)DataContext).SelectedEntry?.FileName;
                    if (filename is not  null)
                    {
                        // FileDrop data takes an array of paths, even for one file.
                        string[] fileItem = { filename };
                        DragDrop.DoDragDrop(this, new DataObject(DataFormats.FileDrop, fileItem), DragDropEffects.Copy);
                    }
                }
            }
        }
    }
}
