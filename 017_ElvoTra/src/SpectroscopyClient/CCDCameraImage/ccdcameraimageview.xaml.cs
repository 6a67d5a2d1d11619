/*
 * Code-behind for the CCD image control: it lets the user pick a position on the image with the
 * left mouse button and draws horizontal and vertical cursor lines over it. The view tracks the
 * CCDCameraImageVM in its DataContext and listens to its PropertyChanged. Clicks and drags are
 * converted from display to sensor coordinates and written to MouseHighlightPosition. The
 * resulting notifications come back to the view, which converts sensor positions back to display
 * coordinates and redraws the lines. Both conversions scale proportionally between the sensor size
 * held by the view model and the image element's actual rendered size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Interop;
using Image = System.Windows.Controls.Image;

namespace ElvoTra.SpectroscopyClient.CCDCameraImage
{
    public partial class CCDCameraImageView : UserControl
    {
        private delegate Point CalculatePointDelegate(int aSensorSizeX, int aSensorSizeY, double aImageSizeX, double aImageSizeY);

        private CCDCameraImageVM myVM;

        public CCDCameraImageView()
        {
            this.InitializeComponent();

            DataContextChanged += ccdCameraImageView_DataContextChanged;

            // A view model assigned before the handler was attached would not raise the event, so
            // it is registered here.
            if (DataContext is CCDCameraImageVM newVm)
                registerVM(newVm);
        }

        private void ccdCameraImageView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is CCDCameraImageVM oldVM)
            {
                // Unsubscribing stops a replaced view model from redrawing this view.
                oldVM.PropertyChanged -= vm_PropertyChanged;
                myVM = null;
            }

            if (e.NewValue is CCDCameraImageVM newVM)
                registerVM(newVM);
        }

        private void registerVM(CCDCameraImageVM aNewVM)
        {
            aNewVM.PropertyChanged += vm_PropertyChanged;
            myVM = aNewVM;
        }

        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only cursor positions and the image itself affect the lines; other notifications are
            // ignored.
            if (e.PropertyName == nameof(CCDCameraImageVM.HighlightPosition1) ||
                e.PropertyName == nameof(CCDCameraImageVM.HighlightPosition2) ||
                e.PropertyName == nameof(CCDCameraImageVM.MouseHighlightPosition) ||
                e.PropertyName == nameof(CCDCameraImageVM.CCDCameraImageBitmap))
                updateLineDrawing();
        }

        private void CCDCameraImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            setMouseHighlightPosition(e);
        }

        private void setMouseHighlightPosition(MouseButtonEventArgs e)
        {
            if (myVM == null)
                return;

            // Position relative to the image element, so the mapping uses the element's rendered
            // size rather than the bitmap's pixel size.
            var displayPosition = e.GetPosition(CCDCameraImage);
            var sensorPosition = convertDisplayToSensor(displayPosition);
            myVM.MouseHighlightPosition = sensorPosition;
        }

        private void ccdCameraImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (myVM == null)
                return;

            // Dragging with the left button held keeps moving the cursor; plain mouse movement
            // does nothing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var displayPosition = e.GetPosition(CCDCameraImage);
                var sensorPosition = convertDisplayToSensor(displayPosition);
                myVM.MouseHighlightPosition = sensorPosition;
            }
        }

        /// <summary>
        /// Set the positions of lines upon position change
        /// </summary>
        private void updateLineDrawing()
        {
            if (myVM == null)
                return;

            updateLineHorizontal(MouseHighlightLine, myVM.MouseHighlightPosition);
            updateLineVertical(MouseHighlightLineVertical, myVM.MouseHighlightPosition);
            updateLineHorizontal(HighlightLine1, myVM.HighlightPosition1);
            updateLineHorizontal(HighlightLine2, myVM.HighlightPosition2);
        }

        private void updateLineVertical(Line aLine, Point? aDisplayPositionOrNull)
        {
            // Without a bitmap the line is left as it was, neither hidden nor moved.
            if (myVM == null || myVM.CCDCameraImageBitmap == null)
                return;

            if (aDisplayPositionOrNull == null)
            {
                aLine.Visibility = Visibility.Hidden;
                return;
            }

            Point position = convertSensorToDisplay(aDisplayPositionOrNull.Value);

            aLine.Y1 = 0;
            aLine.Y2 = myVM.CCDCameraImageBitmap.PixelHeight;
            aLine.X1 = position.X;
            aLine.X2 = aLine.X1;
            aLine.Visibility = Visibility.Visible;
        }

        private void updateLineHorizontal(Line aLine, Point? aSensorPositionOrNull)
        {
            if (myVM == null || myVM.CCDCameraImageBitmap == null)
                return;

            if (aSensorPositionOrNull == null)
            {
                aLine.Visibility = Visibility.Hidden;
                return;
            }

            // The stored value is in sensor pixels and is converted to the element's display size
            // before it is used as a line coordinate.
            Point position = convertSensorToDisplay(aSensorPositionOrNull.Value);

            aLine.X1 = 0;
            aLine.X2 = myVM.CCDCameraImageBitmap.PixelWidth;
            aLine.Y1 = position.Y;
            aLine.Y2 = aLine.Y1;
            aLine.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Example: a sensor 1024 pixels wide shown 512 units wide maps sensor X 200 to 200 / 1024
        /// * 512 = 100.
        /// </summary>
        private Point convertSensorToDisplay(Point aSensorPosition)
        {
            return calculatePointIfPossible((aSensorSizeX, aSensorSizeY, aImageSizeX, aImageSizeY) =>
            {
                double relativeX = aSensorPosition.X / aSensorSizeX;
                double relativeY = aSensorPosition.Y / aSensorSizeY;

                var resultX = relativeX * aImageSizeX;
                var resultY = relativeY * aImageSizeY;
                return new Point(resultX, resultY);
            });
        }

        /// <summary>
        /// Reverses convertSensorToDisplay: a click at displayed X 100 on a 512-wide image of a
        /// 1024-pixel sensor gives sensor X 200; results are neither rounded nor clamped.
        /// </summary>
        private Point convertDisplayToSensor(Point aDisplayPosition)
        {
            return calculatePointIfPossible((aSensorSizeX, aSensorSizeY, aImageSizeX, aImageSizeY) =>
            {
                double relativeX = aDisplayPosition.X / aImageSizeX;
                double relativeY = aDisplayPosition.Y / aImageSizeY;

                var resultX = relativeX * aSensorSizeX;
                var resultY = relativeY * aSensorSizeY;
                return new Point(resultX, resultY);
            });
        }

        private Point calculatePointIfPossible(CalculatePointDelegate aCalculatePointFunc)
        {
            if (myVM == null)
                return new Point();

            var sensorSizeX = myVM.SensorNumPixelsX;
            var sensorSizeY = myVM.SensorNumPixelsY;
            var imageSizeX = CCDCameraImage.ActualWidth;
            var imageSizeY = CCDCameraImage.ActualHeight;

            // Before layout the element's actual size is zero; returning the origin avoids
            // dividing by it in convertDisplayToSensor.
            if (imageSizeX < 1E-10 || imageSizeY < 1E-10)
                return new Point();

            return aCalculatePointFunc(sensorSizeX, sensorSizeY, imageSizeX, imageSizeY);
        }
    }
}
