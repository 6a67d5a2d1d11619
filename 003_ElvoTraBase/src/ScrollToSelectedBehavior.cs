/*
 * Keeps a ListBox's selected item on screen. Setting the attached flag to true hooks
 * SelectionChanged so that each new selection is passed to ScrollIntoView, and setting it to false
 * unhooks it. Elements that are not a ListBox or derived from one are ignored.
 */
using System.Windows;

namespace ElvoTra.Base
{
    using System.Windows.Controls;

    public class ScrollToSelectedBehavior
    {
        public static readonly DependencyProperty ScrollToSelectedProperty = DependencyProperty.RegisterAttached("ScrollToSelected", typeof(bool), typeof(ScrollToSelectedBehavior), new PropertyMetadata(false, new PropertyChangedCallback(scrollToSelectedChanged)));

        public static bool GetScrollToSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(ScrollToSelectedProperty);
        }

        public static void SetScrollToSelected(DependencyObject obj, bool value)
        {
            obj.SetValue(ScrollToSelectedProperty, value);
        }

        private static void scrollToSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listBox = d as ListBox;
            if (listBox != null)
            {
                if ((bool)e.NewValue)
                {

                    // Removing before adding means that setting true more than once still leaves a
                    // single handler.
                    listBox.SelectionChanged -= AListBox_SelectionChanged;
                    listBox.SelectionChanged += AListBox_SelectionChanged;
                }
                else
                {
                    listBox.SelectionChanged -= AListBox_SelectionChanged;
                }
            }
        }

        private static void AListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox theListBox = (ListBox)sender;

            object selectedItem = theListBox.SelectedItem;
            // A cleared selection gives null, and then no scrolling happens; with several items
            // selected, SelectedItem is the first of them.
            if (selectedItem != null)
            {
                theListBox.ScrollIntoView(selectedItem);
            }
        }
    }
}
