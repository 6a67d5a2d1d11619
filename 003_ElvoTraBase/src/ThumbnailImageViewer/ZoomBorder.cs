/*
 * Gives the hosted child a scale-then-translate render transform and drives it from mouse events
 * on the border. The wheel multiplies or divides the scale by 1.2 per step while keeping the point
 * under the cursor in place, and the scale never goes below 1. A left-button drag, with mouse
 * capture on the child, shifts the translation. The transforms are looked up again on every use
 * through the child's TransformGroup, so the handlers return early for a child that lacks it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ElvoTra.Base.ThumbnailImageViewer
{
    /// <summary>
    /// Border that zooms its child with the mouse wheel (around the mouse position) and pans it
    /// with the left mouse button; Reset shows it unzoomed again.
    /// </summary>
    public class ZoomBorder : Border
    {
        private Point panStart;
        private Point panOrigin;

        public override UIElement Child
        {
            get => base.Child;
            set
            {
                // Each assignment of a different non-null child adds another set of handlers to
                // the border. The handlers always work on whatever child is current.
                if (value != null && value != base.Child)
                {
                    var group = new TransformGroup();
                    group.Children.Add(new ScaleTransform());
                    group.Children.Add(new TranslateTransform());
                    value.RenderTransform = group;
                    // A top-left origin makes a child point p appear at p * scale + translate; the
                    // wheel handler's math relies on this.
                    value.RenderTransformOrigin = new Point(0, 0);
                    MouseWheel += child_MouseWheel;
                    MouseLeftButtonDown += child_MouseLeftButtonDown;
                    MouseLeftButtonUp += (s, e) => Child?.ReleaseMouseCapture();
                    MouseMove += child_MouseMove;
                }
                base.Child = value;
            }
        }

        private ScaleTransform scaleTransform => (Child?.RenderTransform as TransformGroup)?.Children.OfType<ScaleTransform>().FirstOrDefault();
        private TranslateTransform translateTransform => (Child?.RenderTransform as TransformGroup)?.Children.OfType<TranslateTransform>().FirstOrDefault();

        public void Reset()
        {
            // Checking only the scale is enough, because the Child setter always creates both
            // transforms together.
            if (scaleTransform == null)
                return;
            scaleTransform.ScaleX = 1.0;
            scaleTransform.ScaleY = 1.0;
            translateTransform.X = 0.0;
            translateTransform.Y = 0.0;
        }

        private void child_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scale = scaleTransform;
            var translate = translateTransform;
            if (scale == null)
                return;
            double zoom = e.Delta > 0 ? 1.2 : 1 / 1.2;
            // Zooming out stops once the scale is at 1 or below; zooming in has no upper limit.
            if (e.Delta < 0 && scale.ScaleX <= 1.0)
                return;
            var relative = e.GetPosition(Child);
            // This is the cursor position in border coordinates. After rescaling, the translation
            // is solved so the same child point lands there again. For example, relative x 100,
            // scale 1 and translate 0 give 100; zooming to 1.2 then sets translate to 100 - 120 =
            // -20.
            double absoluteX = relative.X * scale.ScaleX + translate.X;
            double absoluteY = relative.Y * scale.ScaleY + translate.Y;
            // The clamp stops zooming out at the unzoomed size, but the translation is not reset
            // then; only Reset zeroes it.
            scale.ScaleX = Math.Max(1.0, scale.ScaleX * zoom);
            scale.ScaleY = Math.Max(1.0, scale.ScaleY * zoom);
            translate.X = absoluteX - relative.X * scale.ScaleX;
            translate.Y = absoluteY - relative.Y * scale.ScaleY;
        }

        private void child_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (translateTransform == null)
                return;
            // The drag is measured from this start point and from the translation at this moment,
            // not from the previous move.
            panStart = e.GetPosition(this);
            panOrigin = new Point(translateTransform.X, translateTransform.Y);
            // Mouse capture keeps move events coming while the cursor is outside the child; the
            // move handler acts only while this capture holds.
            Child.CaptureMouse();
        }

        private void child_MouseMove(object sender, MouseEventArgs e)
        {
            if (Child == null || !Child.IsMouseCaptured)
                return;
            // Dragging right by 10 gives delta.X = -10, so the translation grows by 10 and the
            // child follows the cursor.
            var delta = panStart - e.GetPosition(this);
            translateTransform.X = panOrigin.X - delta.X;
            translateTransform.Y = panOrigin.Y - delta.Y;
        }
    }
}
