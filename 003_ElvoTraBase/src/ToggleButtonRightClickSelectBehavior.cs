/*
 * Changes a ToggleButton's mouse handling while its attached Enabled flag is true. A left press
 * runs the button's Command instead of the normal click, and a right press flips IsChecked without
 * running the command. The change callback hooks both preview events on any FrameworkElement, and
 * each handler checks the flag when the event arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ElvoTra.Base
{
    public class ToggleButtonRightClickSelectBehavior
    {
        private static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(ToggleButtonRightClickSelectBehavior),
                new PropertyMetadata(EnabledPropertyChanged));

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

            // The handlers are attached even when the flag is set to false, and removing first
            // keeps one of each; a false flag only makes them do nothing.
            if (obj is FrameworkElement frameworkElement)
            {
                frameworkElement.PreviewMouseLeftButtonDown -= ExecuteLeftMouseDown;
                frameworkElement.PreviewMouseLeftButtonDown += ExecuteLeftMouseDown;

                frameworkElement.PreviewMouseRightButtonDown -= ExecuteRightMouseDown;
                frameworkElement.PreviewMouseRightButtonDown += ExecuteRightMouseDown;
            }
        }

        private static void ExecuteLeftMouseDown(object sender, MouseButtonEventArgs args)
        {
            if ((bool)((DependencyObject)(sender)).GetValue(EnabledProperty))
            {
                // Enabled on a FrameworkElement that is not a ToggleButton, this throws on the
                // first press of either mouse button.
                if (!(sender is ToggleButton toggleButton))
                {
                    throw new Exception("Behavior must be set on Toggle Button");
                }
                if (toggleButton.Command != null)
                {
                    toggleButton.Command.Execute(toggleButton.CommandParameter);
                }
                // Marking the preview event handled stops the button's own left-click handling, so
                // a left press does not toggle IsChecked.
                args.Handled = true;
            }
        }

        private static void ExecuteRightMouseDown(object sender, MouseButtonEventArgs args)
        {
            if ((bool)((DependencyObject)(sender)).GetValue(EnabledProperty))
            {
                if (!(sender is ToggleButton toggleButton))
                {
                    throw new Exception("Behavior must be set on Toggle Button");
                }
                // A null (indeterminate) state becomes true; otherwise true and false swap.
                if (toggleButton.IsChecked.HasValue)
                {
                    toggleButton.IsChecked = !toggleButton.IsChecked.Value;
                }
                else
                {
                    toggleButton.IsChecked = true;
                }
                args.Handled = true;
            }
        }
    }
}
