/*
 * Declares only a boolean attached flag, false by default, with no change callback, so setting it
 * runs no code here and its effect depends entirely on whatever reads the value.
 */
using System.Windows;

namespace ElvoTra.Base
{
    public static class TextBoxClearButtonBehavior
    {
        public static readonly DependencyProperty HasClearButtonProperty =
            DependencyProperty.RegisterAttached("HasClearButton", typeof(bool), typeof(TextBoxClearButtonBehavior), new FrameworkPropertyMetadata(false));

        public static bool GetHasClearButton(DependencyObject obj)
        {
            return (bool)obj.GetValue(HasClearButtonProperty);
        }

        public static void SetHasClearButton(DependencyObject obj, bool value)
        {
            obj.SetValue(HasClearButtonProperty, value);
        }
    }
}
