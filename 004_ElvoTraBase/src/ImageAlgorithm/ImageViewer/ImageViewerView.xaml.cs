/*
 * Connects a WPF user control to an ImageViewerVM. Its visible size is pushed through
 * SetDisplaySizeFromView on resize and whenever a view-model is attached. Input from
 * ImagesItemsControl is forwarded to SetMouseAndKeyboardEventsFromView. The crosshair lines are
 * redrawn when CrossHairPixelPosition or DisplayedROI changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ElvoTra.Base.ImageAlgorithm.ImageStitching;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    public partial class ImageViewerView : UserControl
    {
        /// <summary>
        /// The view-model whose PropertyChanged this control listens to. The pattern variable in
        /// the constructor shadows it, and initNewVM assigns it.
        /// </summary>
        private ImageViewerVM vm = null;

        public ImageViewerView()
        {
            InitializeComponent();

            SizeChanged += (_, __) => setSizeIntoVM();
            DataContextChanged += dataContextChanged;

            // Covers a DataContext that is already present during construction.
            if (DataContext is ImageViewerVM vm)
            {
                initNewVM(vm);
            }

            var keyEventHandler = new MouseAndKeyEventsHandler(ImagesItemsControl);
            keyEventHandler.OnUserInput += (MouseAndKeyEvents aEvent) =>
            {
                // Reads DataContext on each event instead of the vm field, so input goes to
                // whatever context is current.
                if(DataContext is ImageViewerVM ivm)
                {
                    ivm.SetMouseAndKeyboardEventsFromView?.Invoke(aEvent);
                }
            };
        }

        private void initNewVM(ImageViewerVM aVM)
        {
            vm = aVM;
            vm.PropertyChanged += vm_PropertyChanged;
            setSizeIntoVM();
        }

        private void dataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhooks the old view-model so it no longer redraws this control.
            if(e.OldValue is ImageViewerVM oldVM)
            {
                oldVM.PropertyChanged -= vm_PropertyChanged;
            }

            if (e.NewValue is ImageViewerVM newVM)
            {
                initNewVM(newVM);
            }
        }

        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(vm.CrossHairPixelPosition):
                case nameof(vm.DisplayedROI):
                    updateCrossHair();
                    break;
            }
        }

        /// <summary>
        /// Hides both lines when no position or ROI is known. Otherwise it draws a full-width
        /// horizontal line and a full-height vertical line through the point.
        /// </summary>
        private void updateCrossHair()
        {
            if (vm == null)
            {
                return;
            }

            if (vm.CrossHairPixelPosition == null || vm.DisplayedROI == null)
            {
                CrossHairLineHorizontal.Visibility = Visibility.Collapsed;
                CrossHairLineVertical.Visibility = Visibility.Collapsed;
                return;
            }

            Point crossHairPos = getPositionInView(vm.CrossHairPixelPosition);

            CrossHairLineHorizontal.X1 = 0;
            CrossHairLineHorizontal.X2 = ActualWidth;
            CrossHairLineHorizontal.Y1 = crossHairPos.Y;
            CrossHairLineHorizontal.Y2 = crossHairPos.Y;

            CrossHairLineVertical.X1 = crossHairPos.X;
            CrossHairLineVertical.X2 = crossHairPos.X;
            CrossHairLineVertical.Y1 = 0;
            CrossHairLineVertical.Y2 = ActualHeight;

            CrossHairLineHorizontal.Visibility = Visibility.Visible;
            CrossHairLineVertical.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rescales a pixel position from the rect returned by GetPhysicalRectOfElement to WPF
        /// units. Example: physical width 300, ActualWidth 200 and pixel X 150 give 100.
        /// </summary>
        private Point getPositionInView(PixelIndex aPixelPosition)
        {
            Rect physiSize = this.GetPhysicalRectOfElement();
            double posX = aPixelPosition.X / physiSize.Width * ActualWidth;
            double posY = aPixelPosition.Y / physiSize.Height * ActualHeight;
            return new Point(posX, posY);
        }

        private void setSizeIntoVM()
        {
            // The size is not reported while the control is hidden, or without a view-model, or
            // when no visible size is available.
            if (!IsVisible)
            {
                return;
            }

            if (vm == null)
            {
                return;
            }

            var size = WPFHelper.GetVisibleSizeOfControl(this);
            if (size != null)
            {
                vm.SetDisplaySizeFromView?.Invoke(size);
            }
        }
    }
}
