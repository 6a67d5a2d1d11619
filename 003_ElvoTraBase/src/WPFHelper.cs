/*
 * Helpers around WPF threading and element trees. They install a dispatcher synchronization
 * context, search depth-first for descendants of a type, and walk up to the nearest ancestor of a
 * type. They also convert element sizes from device-independent units to device pixels through the
 * element's presentation source.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace ElvoTra.Base
{
    public static class WPFHelper
    {
        /// <summary>
        /// Code that awaits on the UI thread before any window exists finds no synchronization
        /// context; this installs the dispatcher's one so continuations return to that thread.
        /// </summary>
        public static void EnsureSynchronizationContext()
        {
            // An existing context is kept, so calling this again, or on a thread that already has
            // one, changes nothing.
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
        }

        public static T GetFirstVisualChildOfTypeRecursiveOrNull<T>(DependencyObject aParent) where T : DependencyObject
        {
            if (aParent == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(aParent); i++)
            {
                var child = VisualTreeHelper.GetChild(aParent, i);
                // Depth-first: a child's whole subtree is searched before its next sibling, so the
                // result is the first match in pre-order. Nothing below a match is searched.
                var found = child as T ?? GetFirstVisualChildOfTypeRecursiveOrNull<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static IEnumerable<T> GetVisualChildren<T>(DependencyObject aParent) where T : DependencyObject
        {
            if (aParent == null)
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(aParent); i++)
            {
                var child = VisualTreeHelper.GetChild(aParent, i);
                if (child is T typedChild)
                    yield return typedChild;
                // The recursion also descends below matches, so nested elements of type T are all
                // returned, each parent before its children. The sequence is lazy and walks the
                // tree only as it is enumerated.
                foreach (var grandChild in GetVisualChildren<T>(child))
                    yield return grandChild;
            }
        }

        public static T GetParentRecursive<T>(DependencyObject aChild) where T : DependencyObject
        {
            var parent = aChild;
            // The walk starts with aChild itself, so an element of type T returns itself. Visuals
            // follow the visual tree; other objects, such as content elements, which
            // VisualTreeHelper.GetParent does not accept, follow the logical tree.
            while (parent != null && !(parent is T))
                parent = parent is Visual || parent is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(parent) : LogicalTreeHelper.GetParent(parent);
            return parent as T;
        }

        /// <summary>
        /// The size in device pixels, or null while the control is not laid out.
        /// </summary>
        public static DisplaySizePixel GetVisibleSizeOfControl(FrameworkElement aControl)
        {
            // A size of zero means there has been no layout pass yet; the same holds for collapsed
            // elements.
            if (aControl.ActualWidth <= 0 || aControl.ActualHeight <= 0)
                return null;
            var source = PresentationSource.FromVisual(aControl);
            // M11 and M22 are the horizontal and vertical DPI scale factors. Without a
            // presentation source, for example when the element is not in a shown window, the
            // scale is 1. At 150 % scaling, 200 x 100 units become 300 x 150 pixels, and fractions
            // are truncated.
            var scaleX = source?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
            var scaleY = source?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;
            return new DisplaySizePixel((int)(aControl.ActualWidth * scaleX), (int)(aControl.ActualHeight * scaleY));
        }

        /// <summary>
        /// The element's rectangle in device pixels, from (0, 0).
        /// </summary>
        public static Rect GetPhysicalRectOfElement(this FrameworkElement aElement)
        {
            // Uses the same scaling as GetVisibleSizeOfControl, but with no layout check and no
            // rounding, so an element not yet laid out gives an empty rectangle.
            var transform = PresentationSource.FromVisual(aElement)?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
            return new Rect(0, 0, aElement.ActualWidth * transform.M11, aElement.ActualHeight * transform.M22);
        }
    }
}
