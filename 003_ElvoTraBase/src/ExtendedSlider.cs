/*
 * Extends Slider with a thumb brush property, a drag restart when the mouse re-enters the thumb
 * with the left button held but nothing captured, and formatting for the built-in auto tooltip.
 * That tooltip is the base Slider's private instance, reached by reflection and cached. After each
 * drag start and drag delta, the base handler runs first and FormatAutoToolTipContent then
 * rewrites the content. The new content is CustomAutoToolTip or the current content, passed
 * through AutoToolTipFormat.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace ElvoTra.Base
{
    [ExcludeFromCodeCoverage]
    public class ExtendedSlider : Slider
    {
        /// <summary>
        /// Kept so that OnApplyTemplate can unhook the previous template's thumb before it hooks
        /// the new one.
        /// </summary>
        private Thumb _thumb;
        private ToolTip autoToolTip;
        private string autoToolTipFormat;
        private string autoToolTipNewContent;

        public static readonly DependencyProperty ThumbColorProperty = DependencyProperty.Register("ThumbColor", typeof(System.Windows.Media.Brush), typeof(ExtendedSlider), new PropertyMetadata(Brushes.LightGray));
        public Brush ThumbColor
        {
            get { return (Brush)GetValue(ThumbColorProperty); }
            set { SetValue(ThumbColorProperty, value); }
        }

        #region Mouse Click Allow (Code improvement )

        private void thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            //sometimes thumb loses the mouse capture has to be created again when entered
            //sometimes the old capture gets lost when pressing the slider
            if ((e.LeftButton == MouseButtonState.Pressed) && (e.MouseDevice.Captured == null))
            {
                // The synthetic left-button press is handled by the thumb as a new press, which
                // starts capture and dragging again.
                MouseButtonEventArgs newEvent = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
                newEvent.RoutedEvent = MouseLeftButtonDownEvent;
                (sender as Thumb).RaiseEvent(newEvent);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_thumb != null)
            {
                _thumb.MouseEnter -= thumb_MouseEnter;
            }

            _thumb = (this.GetTemplateChild("PART_Track") as Track).Thumb;
            if (_thumb != null)
            {
                _thumb.MouseEnter += thumb_MouseEnter;
            }
        }

        #endregion Mouse Click Allow (Code improvement )

        #region AutoToolTip

        public string AutoToolTipFormat
        {
            get
            {
                return autoToolTipFormat;
            }
            set
            {
                autoToolTipFormat = value;
            }
        }

        public static readonly DependencyProperty CustomAutoToolTipProperty = DependencyProperty.Register("CustomAutoToolTip", typeof(string), typeof(ExtendedSlider),
            new PropertyMetadata("", new PropertyChangedCallback(CustomAutoToolTipPropertyChangedCallback)));

        public string CustomAutoToolTip
        {
            get { return (string)GetValue(CustomAutoToolTipProperty); }
            set { SetValue(CustomAutoToolTipProperty, value); }
        }

        /// <summary>
        /// Sets the live tooltip at once if it already exists, and stores the text so that every
        /// later drag shows it in place of the value. The default empty string never passes through
        /// this callback, so the stored field stays null until the property is actually set.
        /// </summary>
        private static void CustomAutoToolTipPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ExtendedSlider slider = d as ExtendedSlider;

            ToolTip toolTip = slider.AutoToolTip;
            if (toolTip != null)
            {
                toolTip.Content = e.NewValue;
            }
            slider.autoToolTipNewContent = e.NewValue as string;
        }

        private void FormatAutoToolTipContent()
        {
            if (AutoToolTip == null)
            {
                return;
            }

            // Example: with format "{0} mm", stored text null and tooltip content "12", the result
            // is "12 mm". With stored text "max" the result is "max mm".
            object content = AutoToolTip.Content;
            if (autoToolTipNewContent != null)
            {
                content = autoToolTipNewContent;
            }

            if (!String.IsNullOrEmpty(AutoToolTipFormat))
            {
                AutoToolTip.Content = String.Format(AutoToolTipFormat, content);
            }
            else
            {
                AutoToolTip.Content = content;
            }
        }

        private ToolTip AutoToolTip
        {
            get
            {
                // A null result is not cached, so the lookup repeats on each access until a
                // tooltip is found. If the field does not exist, formatting does nothing.
                if (autoToolTip == null)
                {
                    FieldInfo fieldInfo = typeof(Slider).GetField("_autoToolTip", BindingFlags.NonPublic | BindingFlags.Instance);
                    autoToolTip = fieldInfo?.GetValue(this) as ToolTip;
                }

                return autoToolTip;
            }
        }

        protected override void OnThumbDragStarted(System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Base handling runs first, so the formatting below is applied on top of whatever the
            // base leaves in the tooltip.
            base.OnThumbDragStarted(e);
            FormatAutoToolTipContent();
        }

        protected override void OnThumbDragDelta(System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            FormatAutoToolTipContent();
        }

        #endregion AutoToolTip
    }
}
