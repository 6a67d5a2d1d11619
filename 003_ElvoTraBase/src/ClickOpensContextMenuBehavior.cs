/*
 * Attached behavior that opens an element's own ContextMenu below it on left mouse button down,
 * rather than only on a right click. Setting Enabled hooks a preview handler on the element. The
 * handler reads Enabled again on each press, so setting the property to false leaves the handler
 * attached but inert.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ElvoTra.Base
{
    public class ClickOpensContextMenuBehavior
    {
        private static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(ClickOpensContextMenuBehavior), new PropertyMetadata(EnabledPropertyChanged));

        public static bool GetEnabled(DependencyObject obj) 
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value) 
        {
            obj.SetValue(EnabledProperty, value);
        }

        private static void EnabledPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is FrameworkElement aElement)
            {
                // Add a handler 
                aElement.PreviewMouseLeftButtonDown -= (MouseButtonEventHandler) ExecuteMouseDown;
                // Removing before adding keeps a single subscription when Enabled changes
                // repeatedly, since the same static method delegate is removed and added each
                // time.
                aElement.PreviewMouseLeftButtonDown += (MouseButtonEventHandler) ExecuteMouseDown;
            }
        }

        private static void aButton_Click(object sender, RoutedEventArgs e)
        {
            var enabled = (bool)((DependencyObject) sender).GetValue(EnabledProperty);
            if (enabled)
            {
                if (sender is Button b)
                {
                    if (b.ContextMenu != null)
                    {
                        showContextMenu(sender, b.ContextMenu);
                    }
                }
            }
        }

        /// <summary>
        /// Enables the menu and ties it to the sender before opening it, so the menu is placed
        /// under the clicked element.
        /// </summary>
        private static void showContextMenu(object sender, ContextMenu aContextMenu)
        {
            aContextMenu.IsEnabled = true;
            aContextMenu.PlacementTarget = sender as UIElement;
            aContextMenu.Placement = PlacementMode.Bottom;
            aContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The event is not marked handled, so the press still reaches the element after the menu
        /// opens. Elements without a ContextMenu are ignored.
        /// </summary>
        private static void ExecuteMouseDown(object sender, MouseEventArgs args)
        {
            var enabled = (bool)((DependencyObject)sender).GetValue(EnabledProperty);
            if (enabled)
            {
                if (sender is FrameworkElement element)
                {
                    if (element.ContextMenu != null)
                    {
                        showContextMenu(sender, element.ContextMenu);
                    }
                }
            }
        }
    }
}
