/*
 * Attached bool property that scrolls a ScrollViewer to its bottom when the value changes to true.
 * On any other element it acts on the first ScrollViewer found in that element's visual tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElvoTra.Base
{
    public static class AutoScrollAttached
    {
        public static readonly DependencyProperty AutoScrollProperty =
        DependencyProperty.RegisterAttached("AutoScroll", typeof(bool), typeof(AutoScrollAttached),
        new PropertyMetadata(false, AutoScrollPropertyChanged));

        public static bool GetAutoScroll(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollProperty);
        }

        public static void SetAutoScroll(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollProperty, value);
        }

        /// <summary>
        /// Runs only on a change, so setting true twice in a row scrolls once; to scroll again the
        /// value must go to false and back to true. If no ScrollViewer is found, nothing happens.
        /// </summary>
        private static void AutoScrollPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollViewer scrollViewer = d as ScrollViewer;
            if (scrollViewer == null)
            {
                scrollViewer = WPFHelper.GetFirstVisualChildOfTypeRecursiveOrNull<ScrollViewer>(d);
            }
            
            if (scrollViewer != null)            
            {
                if((bool)e.NewValue)
                {                    
                    scrollViewer.ScrollToBottom();
                }
            }
        }
    }
}
