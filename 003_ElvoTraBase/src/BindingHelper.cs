/*
 * Pushes a binding's value back to its source when Enter is pressed, without waiting for the
 * binding's usual update trigger. The attached value names the DependencyProperty whose binding
 * should be pushed, for example TextBox.TextProperty. Setting it hooks PreviewKeyDown on the
 * element, and on Return the handler reads the attached value from the event source and calls
 * UpdateSource on that property's BindingExpression.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace ElvoTra.Base
{
    public static class BindingHelper
    {
        public static readonly DependencyProperty UpdateBindingPressingEnterProperty;
        static BindingHelper()
        {
            UpdateBindingPressingEnterProperty = DependencyProperty.RegisterAttached("UpdateBindingPressingEnter", typeof(DependencyProperty), typeof(BindingHelper), new PropertyMetadata(null, OnUpdateBindingPressingEnterPropertyChanged));
        }

        public static void SetUpdateBindingPressingEnter(DependencyObject dp, DependencyProperty value)
        {
            dp.SetValue(UpdateBindingPressingEnterProperty, value);
        }

        public static DependencyProperty GetUpdateBindingPressingEnter(DependencyObject dp)
        {
            return (DependencyProperty)dp.GetValue(UpdateBindingPressingEnterProperty);
        }

        private static void OnUpdateBindingPressingEnterPropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = dp as UIElement;
            if (element == null)
            {
                return;
            }
            // Removing before adding means a change from one non-null property to another leaves
            // exactly one handler, and a change to null leaves none.
            if (e.OldValue != null)
            {
                element.PreviewKeyDown -= HandlePreviewKeyDown;
            }
            if (e.NewValue != null)
            {
                element.PreviewKeyDown += new KeyEventHandler(HandlePreviewKeyDown);
            }
        }
        private static void HandlePreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DoUpdateSource(e.Source);
            }
        }
        private static void DoUpdateSource(object source)
        {
            // The lookup uses e.Source rather than the hooked element, so when the source is an
            // element without the attached value, the property is null and nothing is updated.
            DependencyObject obj = source as DependencyObject;
            if (obj == null)
            {
                return;
            }
            DependencyProperty property = GetUpdateBindingPressingEnter(obj);
            if (property == null)
            {
                return;
            }
            UIElement element = source as UIElement;
            if (element == null)
            {
                return;
            }
            BindingExpression binding = BindingOperations.GetBindingExpression(element, property);
            // A property that has no binding on the element gives null, and Enter then does
            // nothing.
            if (binding != null)
            {
                binding.UpdateSource();
            }
        }
    }
}
