/*
 * Lets the user drag an element inside its parent with the left mouse button; setting AllowDrag
 * creates a helper that subscribes to the element's preview mouse events. Mouse down records an
 * anchor relative to the root and captures the mouse. Each move shifts the element's left and top
 * margin by the pointer delta, clamped to the parent's actual size. Button up or lost capture ends
 * the drag.
 */
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;

namespace ElvoTra.Base
{
    public class DragUserControlBehavior
    {
        public static readonly DependencyProperty AllowDragProperty = DependencyProperty.RegisterAttached("AllowDrag", typeof(bool), typeof(DragUserControlBehavior), new UIPropertyMetadata(false, OnAllowDragPropertyChanged));

        public static bool GetAllowDrag(DependencyObject obj)
        {
            return (bool)obj.GetValue(AllowDragProperty);
        }

        public static void SetAllowDrag([NotNull] DependencyObject obj, bool value)
        {
            obj.SetValue(AllowDragProperty, value);
        }

        /// <summary>
        /// The element's event subscriptions keep the helper alive, so the local reference is not
        /// needed. The cast throws if the property is set on something that is not a
        /// FrameworkElement.
        /// </summary>
        private static void OnAllowDragPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // ReSharper disable once UnusedVariable
            var helper = new DragUserControlHelper((FrameworkElement)d);
        }
    }

    internal class DragUserControlHelper
    {
        private readonly FrameworkElement element;
        private Point anchorPoint;
        private bool isInDrag;

        #region Constructors

        public DragUserControlHelper([NotNull] FrameworkElement aElement)
        {
            element = aElement;
            element.PreviewMouseLeftButtonDown += MouseLeftButtonDown;
            element.LostMouseCapture += LostMouseCapture;
            element.PreviewMouseLeftButtonUp += MouseLeftButtonUp;
            element.PreviewMouseMove += MouseMove;
        }

        #endregion

        #region Private Methods

        private void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var frameworkElement = (FrameworkElement)sender;
            // Positions are taken relative to the root, not the element, so the deltas stay
            // correct while the element itself moves.
            anchorPoint = e.GetPosition(null);
            frameworkElement.CaptureMouse();
            frameworkElement.LostMouseCapture += LostMouseCapture;
            
            isInDrag = true;
            e.Handled = true;
        }

        private void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isInDrag)
            {
                ((FrameworkElement)sender).ReleaseMouseCapture();
                isInDrag = false;
                e.Handled = true;
            }
        }

        private void LostMouseCapture(object sender, MouseEventArgs e)
        {
            ((FrameworkElement)sender).LostMouseCapture -= LostMouseCapture;
            isInDrag = false;
        }

        private void MouseMove(object sender, MouseEventArgs e)
        {
            if (isInDrag == false)
            {
                return;
            }

            
            var c = (FrameworkElement)sender;
            var p = (FrameworkElement)c.Parent;
            
            Point currentPoint = e.GetPosition(null);
            var offset_X = currentPoint.X - anchorPoint.X;
            var offset_Y = currentPoint.Y - anchorPoint.Y;
            // Resetting the anchor on each move makes the offsets incremental. For example, anchor
            // (100,50) and pointer (104,47) move the margin by (+4,-3).
            anchorPoint = currentPoint;

            var curLeft = c.Margin.Left;
            var curTop= c.Margin.Top;
            var newLeft = curLeft + offset_X;
            var newTop = curTop + offset_Y;
            var Width = c.ActualWidth;
            var Height= c.ActualHeight;

            // Clamping keeps the element inside the parent. With parent width 300, element width
            // 100 and newLeft 250, the right limit sets newLeft to 200.
            if (newLeft < 0) newLeft = 0;  // left limit
            if (newLeft + Width >= p.ActualWidth) newLeft = p.ActualWidth - Width;  // right limit

            if (newTop < 0) newTop = 0;  // top limit
            if (newTop + Height >= p.ActualHeight) newTop = p.ActualHeight - Height;  // bottom limit

            // Only left and top are kept; any right or bottom margin set earlier is replaced by 0.
            c.Margin = new Thickness(newLeft, newTop, 0, 0);
        }


        #endregion
    }
}
