/*
 * Shows placeholder content over an empty TextBox, a ComboBox with nothing selected, or an
 * ItemsControl with no items. Setting the attached Watermark hooks load, focus and content-change
 * events, and each runs checkWatermarkVisibility. That method decides whether the control is
 * empty, then either puts a fresh WatermarkAdorner in the control's adorner layer or removes it.
 * The adorner draws the content in a ContentControl sized to the control and styled from its font
 * and padding.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace ElvoTra.Base
{
    public static class WatermarkService
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.RegisterAttached("Watermark", typeof(object), typeof(WatermarkService),
            new FrameworkPropertyMetadata((object)null, onWatermarkChanged));

        public static object GetWatermark(DependencyObject d)
        {
            return d.GetValue(WatermarkProperty);
        }

        public static void SetWatermark(DependencyObject d, object value)
        {
            d.SetValue(WatermarkProperty, value);
        }

        private static void onWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws InvalidCastException when the property is set on anything that is
            // not a Control.
            Control control = (Control)d;

            // Loaded runs the check again once the control is in a tree, because showWatermark
            // adds nothing while GetAdornerLayer returns null.
            control.Loaded += (s, evt) => { checkWatermarkVisibility(control); };
            control.GotKeyboardFocus += (s, evt) => { checkWatermarkVisibility(control); };
            control.LostKeyboardFocus += (s, evt) => { checkWatermarkVisibility(control); };

            // ComboBox is tested before ItemsControl because a ComboBox is also an ItemsControl,
            // and this order makes a ComboBox follow its selection rather than its item list.
            if (d is TextBoxBase)
            {
                (d as TextBoxBase).TextChanged += (s, evt) => { checkWatermarkVisibility(control); };
            }
            else if (control is ComboBox)
            {
                (control as ComboBox).SelectionChanged += (s, evt) => { checkWatermarkVisibility(control); };
            }
            else if (control is ItemsControl)
            {
                ((INotifyCollectionChanged)(control as ItemsControl).Items).CollectionChanged += (s, a) => { checkWatermarkVisibility(control); };
            }
        }

        private static void checkWatermarkVisibility(Control control)
        {
            // A true value leads to showWatermark below, so it marks the control as empty.
            bool removeAdorner;

            if (control is TextBoxBase)
            {
                // Only a TextBox is checked for text, so other TextBoxBase controls keep hasText
                // true and never show the watermark; whitespace counts as empty, so Text "   "
                // shows it.
                var hasText = true;
                if (control is TextBox)
                    hasText = !string.IsNullOrWhiteSpace((control as TextBox).Text);

                removeAdorner = !hasText;
            }
            else if (control is ComboBox)
            {
                // SelectedIndex is -1 when nothing is selected, and the watermark is then shown.
                removeAdorner = (control as ComboBox).SelectedIndex < 0;
            }
            else if (control is ItemsControl)
            {
                // An empty Items collection shows the watermark, and every other control type
                // always has it removed.
                removeAdorner = (control as ItemsControl).Items?.Count == 0;
            }
            else
            {
                removeAdorner = false;
            }

            if (removeAdorner)
            {
                showWatermark(control);
            }
            else
            {
                removeWatermark(control);
            }
        }

        private static void removeWatermark(UIElement control)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(control);

            if (layer != null)
            {
                Adorner[] adorners = layer.GetAdorners(control);

                if (adorners == null)
                {
                    return;
                }

                foreach (Adorner adorner in adorners)
                {
                    if (adorner is WatermarkAdorner)
                    {
                        adorner.Visibility = Visibility.Hidden;
                        layer.Remove(adorner);
                    }
                }
            }
        }

        private static void showWatermark(Control control)
        {
            // Removing first keeps at most one watermark adorner from this service on the control,
            // even though the check repeats on every keystroke or focus change.
            removeWatermark(control);

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(control);

            if (layer != null)
            {
                // The content is read from the attached property on each show, so a changed
                // watermark value appears at the next check.
                WatermarkAdorner wmAdorner = new WatermarkAdorner(control, GetWatermark(control));
                layer.Add(wmAdorner);
            }
        }
    }

    public class WatermarkAdorner : Adorner
    {
        private readonly Control adornedElement;
        private readonly ContentControl watermarkContentControl;

        public WatermarkAdorner(Control aAdornedElement, object watermark)
            : base(aAdornedElement)
        {
            this.adornedElement = aAdornedElement;
            // With hit testing off, mouse clicks pass through to the control underneath.
            IsHitTestVisible = false;

            this.watermarkContentControl = new ContentControl();
            this.watermarkContentControl.Content = watermark;

            this.watermarkContentControl.FontFamily = aAdornedElement.FontFamily;
            this.watermarkContentControl.FontSize = aAdornedElement.FontSize;
            this.watermarkContentControl.FontWeight = aAdornedElement.FontWeight;
            this.watermarkContentControl.BorderThickness = aAdornedElement.BorderThickness;


            // The watermark is drawn at 40% opacity to look faint, except on a ComboBox, where it
            // is fully opaque.
            var opacity = 0.4;

            if (adornedElement is ComboBox)
                opacity = 1;

            watermarkContentControl.Opacity = opacity;

            // Offsets the content by the control's padding, plus 2 on the left; for example,
            // Padding 4,3 gives Margin 6,3,0,0.
            this.watermarkContentControl.Margin = new Thickness(adornedElement.Padding.Left + 2, adornedElement.Padding.Top, 0, 0);
            this.watermarkContentControl.VerticalAlignment = adornedElement.VerticalContentAlignment;

            // Visibility follows the control's IsVisible through BooleanToVisibilityConverter, so
            // the watermark collapses while the control is not visible.
            var binding = new System.Windows.Data.Binding("IsVisible");
            binding.Source = aAdornedElement;
            binding.Converter = new BooleanToVisibilityConverter();
            this.SetBinding(VisibilityProperty, binding);
        }

        protected override int VisualChildrenCount { get { return 1; } }

        protected override Visual GetVisualChild(int index)
        {
            return this.watermarkContentControl;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Measuring against the control's rendered size and returning that size makes the
            // adorner cover the whole control, and Arrange then fills that area.
            this.watermarkContentControl.Measure(this.adornedElement.RenderSize);
            return this.adornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.watermarkContentControl.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
