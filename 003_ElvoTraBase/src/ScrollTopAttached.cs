/*
 * Attached bool property that scrolls a ScrollViewer, or the first one in the element's visual
 * tree, back to the top when the value changes to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base
{
    public static class ScrollTopAttached
    {
        public static readonly DependencyProperty ScrollTopProperty =
        DependencyProperty.RegisterAttached("ScrollTop", typeof(bool), typeof(ScrollTopAttached),
        new PropertyMetadata(false, ScrollTopPropertyChanged));

        public static bool GetScrollTop(DependencyObject obj)
        {
            return (bool)obj.GetValue(ScrollTopProperty);
        }

        public static void SetScrollTop(DependencyObject obj, bool value)
        {
            obj.SetValue(ScrollTopProperty, value);
        }

        /// <summary>
        /// Acts only when the value changes and becomes true, so leaving it true does not scroll
        /// again. An element with no ScrollViewer is ignored.
        /// </summary>
        private static void ScrollTopPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer scrollViewer = d as ScrollViewer;
            if (scrollViewer == null)
            {
                scrollViewer = WPFHelper.GetFirstVisualChildOfTypeRecursiveOrNull<ScrollViewer>(d);
            }

            if (scrollViewer != null)
            {
                if ((bool)e.NewValue)
                {
                    scrollViewer.ScrollToHome();
                }
            }
        }
    }
}
