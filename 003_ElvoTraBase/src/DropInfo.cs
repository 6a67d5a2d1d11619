/*
 * Carries a dragged view and its data through WPF drag-and-drop: the DropInfo itself is the
 * DataObject payload, keyed by DropInfoHelper's format string. While dragging, a half-transparent
 * topmost window shows a VisualBrush copy of the view. GiveFeedback keeps it under the mouse, and
 * it is closed in a finally block. MouseDown and MouseMove can be attached as handlers on elements
 * whose DataContext is T; they hand off to DragDropHelper, which builds a separate DropInfo for
 * the actual drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using ElvoTra.Base;
using System.Windows.Interop;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ElvoTra.Base
{
    public class DropInfo<T> where T : class
    {
        public FrameworkElement View;
        public T Data;
        
        /// <summary>
        /// Exists only between CreateDragDropWindow and the end of StartDragAndDispose.
        /// </summary>
        Window dragDropWindow = null;

        public DropInfo(FrameworkElement aView, T aData)
        {
            View = aView;
            Data = aData;
        }
        public DropInfo()
        {
        }

        public void UpdateWindowPosition()
        {
            if(dragDropWindow != null)
            {
                // Moves the preview so it is centred on the mouse.
                ElvoTra.Base.WindowPositionHelper.AdjustWindowPosition(new WindowOpenInfoAndWindow( dragDropWindow, new WindowOpenInfo(WindowOpenPosition.MouseCenter)));
            }
        }

        void CreateDragDropWindow()
        {
            dragDropWindow = new ElvoTraWindow();
            dragDropWindow.WindowStyle = WindowStyle.None;
            dragDropWindow.AllowsTransparency = true;
            dragDropWindow.AllowDrop = false;
            dragDropWindow.Background = null;
            // Not hit-testable, and made transparent to mouse and drag-over once its handle
            // exists, so drop targets under the preview still get the events.
            dragDropWindow.IsHitTestVisible = false;
            dragDropWindow.SizeToContent = SizeToContent.WidthAndHeight;
            dragDropWindow.Topmost = true;
            dragDropWindow.ShowInTaskbar = false;
            dragDropWindow.Opacity = 0.5;
            dragDropWindow.SourceInitialized += (s, e) =>
            {
                ElvoTra.Base.WindowHelper.MakeWindowTransparentForMouseAndDragOver(dragDropWindow);
            };
            if(View == null)
                throw new Exception("View == null");

            System.Windows.Shapes.Rectangle copyWindowRectangle = new System.Windows.Shapes.Rectangle();
            // The size is taken once, from the view's current actual size. The VisualBrush then
            // paints the view's live rendering into it.
            copyWindowRectangle.Width = View.ActualWidth;
            copyWindowRectangle.Height = View.ActualHeight;

            copyWindowRectangle.Fill = new VisualBrush(View);
            dragDropWindow.Content = copyWindowRectangle;
            
            // The window is shown far off-screen first and only then moved to the mouse, so it
            // doesn't appear at a default position.
            dragDropWindow.Left = -100000;
            dragDropWindow.Top = -100000;

            // The window isn't activated, so focus stays with the source window during the drag.
            dragDropWindow.ShowActivated = false;
            dragDropWindow.Show();
            UpdateWindowPosition();
        }

        /// <summary>
        /// WPF raises GiveFeedback on the source repeatedly during a drag, which is what makes the
        /// preview follow the mouse.
        /// </summary>
        public void GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            UpdateWindowPosition();
        }

        public void StartDragAndDispose(DragDropEffects aDropEffects)
        {
            // Needs View for the preview and as the drag source. Instances built with the
            // parameterless constructor can only be used through MouseDown and MouseMove.
            if (View == null)
                throw new Exception("Method only available if View is registered. Otherwise use the event functions.");

            CreateDragDropWindow();
            View.GiveFeedback += GiveFeedback;
            // Stores this instance under the type's format string, so a drop target gets it back
            // with GetDropInfo<T>.
            DataObject copyData = new DataObject(DropInfoHelper.GetFormatString(typeof(T)), this);
            try
            {
                DragDrop.DoDragDrop(View, copyData, aDropEffects);
            }
            catch(System.Runtime.InteropServices.COMException ex) when (ex.HResult == unchecked((int)0x80004005))
            {
            }
            finally
            {
                // Runs on every exit path, so the handler is unsubscribed and the preview window
                // is never left open.
                View.GiveFeedback -= GiveFeedback;
                if (dragDropWindow != null)
                {
                    dragDropWindow.Close();
                    dragDropWindow = null;
                }
            }
        }

        System.Windows.Point? startPoint = null;
        /// <summary>
        /// Remembers which element got the press, so moves reported by other elements sharing these
        /// handlers are ignored.
        /// </summary>
        object startPointSender = null;
        public void MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;
            // The cursor position comes from MouseHelper and may be null, unlike the
            // element-relative position used in DragDropHelper.
            startPoint = MouseHelper.GetMouseCursorPosNullable();
            startPointSender = sender;
        }

        public void MouseMove(object sender, MouseEventArgs e)
        {
            if (!startPoint.HasValue)
            {
                return;
            }
            if(sender != startPointSender)
                return;

            var mousePos = MouseHelper.GetMouseCursorPosNullable();
            // If the cursor position can't be read, the pending press is dropped.
            if (!mousePos.HasValue)
            {
                startPoint = null;
                startPointSender = null;
                return;
            }
            var diff = startPoint.Value - mousePos.Value;
            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    var framworkElement = (FrameworkElement)sender;
                    View = framworkElement;
                    // The DataContext must be a T or null, because the explicit cast throws on any
                    // other type. With null, no drag starts.
                    Data = (T)framworkElement.DataContext;
                    if(Data == null)
                    {
                        startPoint = null;
                        return;
                    }
                    DragDropHelper.StartDragAndDispose(View, Data);

                    // Cleared after the blocking drag so this handler instance can be reused for
                    // the next element.
                    View = null;
                    Data = null;
                    e.Handled = true;
                }
                startPoint = null;
                startPointSender = null;
            }
        }

    }
}
