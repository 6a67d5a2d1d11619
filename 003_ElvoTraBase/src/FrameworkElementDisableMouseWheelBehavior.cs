/*
 * Attached behavior that stops an element from handling the mouse wheel itself and passes each
 * wheel turn on to its parent instead.
 */
using System.Windows;
using System.Windows.Input;

namespace ElvoTra.Base
{
    public class FrameworkElementDisableMouseWheelBehavior
    {
        public static readonly DependencyProperty DisabledProperty = DependencyProperty.RegisterAttached("Disabled", typeof(bool), typeof(FrameworkElementDisableMouseWheelBehavior), new PropertyMetadata(DisabledPropertyChanged));

        public static bool GetDisabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(DisabledProperty);
        }

        public static void SetDisabled(DependencyObject obj, bool value)
        {
            obj.SetValue(DisabledProperty, value);
        }

        private static void DisabledPropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            if (!(dp is FrameworkElement element))
            {
                return;
            }

            // Unhooking on an old true and hooking on a new true keeps at most one subscription
            // per element as the value toggles.
            if (e.OldValue is bool oldValue && oldValue)
            {
                element.PreviewMouseWheel -= Element_MouseWheel;
            }

            if (e.NewValue is bool newValue && newValue)
            {
                element.PreviewMouseWheel += Element_MouseWheel;
            }
        }

        private static void Element_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sender is FrameworkElement element))
            {
                throw new System.Exception("FrameworkElementDisableMouseWheelBehavior: Element is not Framework Element");
            }

            // Handling the preview event suppresses the element's own wheel handling. A fresh
            // bubbling MouseWheel event with the same delta is raised on the parent instead.
            // Nothing is forwarded when the parent is not a FrameworkElement.
            e.Handled = true;
            if (element.Parent is FrameworkElement parentElement)
            {
                parentElement.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent,
                    Source = sender,
                });
            }
        }
    }
}
