/*
 * Attached behavior that binds an element's Visibility to its own IsEnabled through
 * BooleanToVisibilityConverter, so a disabled element is not shown.
 */
using System.Windows;
using System.Windows.Data;
using JetBrains.Annotations;

namespace ElvoTra.Base
{
    public class HideIfDisabledBehavior
    {
        public static readonly DependencyProperty HideIfDisabledProperty = DependencyProperty.RegisterAttached("HideIfDisabled", typeof(HideIfDisabledKind), typeof(HideIfDisabledBehavior), new UIPropertyMetadata(HideIfDisabledKind.DoNotHide, OnHideIfDisabledPropertyChanged));

        public static HideIfDisabledKind GetHideIfDisabled(DependencyObject obj)
        {
            return (HideIfDisabledKind)obj.GetValue(HideIfDisabledProperty);
        }

        public static void SetHideIfDisabled([NotNull] DependencyObject obj, HideIfDisabledKind value)
        {
            obj.SetValue(HideIfDisabledProperty, value);
        }

        private static void OnHideIfDisabledPropertyChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs args)
        {
            if (!(dpo is FrameworkElement element))
            {
                return;
            }

            var value = (HideIfDisabledKind)args.NewValue;
            // DoNotHide returns before any binding is made, and leaves any existing Visibility
            // binding as it is.
            if (value == HideIfDisabledKind.DoNotHide)
            {
                return;
            }
            
            // This binding replaces any local Visibility value, so from then on the element's
            // visibility follows IsEnabled.
            var b = new Binding("IsEnabled")
            {
                Source = (FrameworkElement)element,
                Converter = new System.Windows.Controls.BooleanToVisibilityConverter()
            };

            if(value == HideIfDisabledKind.Hide)
            {
                // Only the Hide kind passes a converter parameter; other kinds bind without one.
                b.ConverterParameter = "Hide";
            }

            element.SetBinding(UIElement.VisibilityProperty, b);
        }
    }
}
