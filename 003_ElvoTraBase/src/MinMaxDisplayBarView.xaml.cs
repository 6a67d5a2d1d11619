/*
 * A WPF control that draws a bar for a current value between MinValue and MaxValue, plus two
 * optional secondary values, as lines on a canvas. It also shades the span between the two
 * secondary lines and recolors a gradient red at one end or over the whole bar when a warning
 * condition holds. Load, resize and most property changes all run updateGUI, which follows a fixed
 * order: compute 0..1 ratios into fields, place the lines from those ratios, place the range
 * rectangle from the lines' coordinates, then recolor. The mouse handlers read the same ratio
 * fields. In SecondaryRange drag mode they hit-test and drag the secondary lines, and an optional
 * double click sets CurrentValue from the pointer position.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ElvoTra.Base
{
    /// <summary>
    /// Interaction logic for MinMaxDisplayBarView.xaml
    /// </summary>
    public partial class MinMaxDisplayBarView : UserControl
    {
        /// <summary>
        /// Position of each value within Min..Max as a 0..1 ratio, where 0 is the Min end. The
        /// value is 0.5 when the range is too small. updateGUICalculateCurrentValues writes these,
        /// and line placement, warnings and mouse hit-testing read them. Only the current value is
        /// clamped first, so a secondary ratio can fall outside 0..1.
        /// </summary>
        private double currentValueRatio = 0.5;
        private double currentSecondaryValue1Ratio = 0.5;
        private double currentSecondaryValue2Ratio = 0.5;

        #region Construction and Deconstruction

        /// <summary>
        /// Load and resize rerun the layout because line positions come from the canvas ActualWidth
        /// and ActualHeight, which are not final until layout has happened.
        /// </summary>
        public MinMaxDisplayBarView()
        {
            InitializeComponent();
            Loaded += (s, e) => { updateGUI(); };
            SizeChanged += (s, e) => { updateGUI(); };

            MouseDown += MinMaxDisplayBarView_MouseDown;
            MouseUp += MinMaxDisplayBarView_MouseUp;
            MouseMove += MinMaxDisplayBarView_MouseMove;
            LostMouseCapture += MinMaxDisplayBarView_LostMouseCapture;
            MouseDoubleClick += MinMaxDisplayBarView_MouseDoubleClick;
        }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Dragging of the secondary lines is enabled only when this is SecondaryRange; the default
        /// None turns all drag handling off.
        /// </summary>
        public static readonly DependencyProperty MouseDragModeProperty =
            DependencyProperty.Register("MouseDragMode", typeof(MinMaxMouseDragMode), typeof(MinMaxDisplayBarView), new PropertyMetadata(MinMaxMouseDragMode.None));

        public MinMaxMouseDragMode MouseDragMode
        {
            get { return (MinMaxMouseDragMode)GetValue(MouseDragModeProperty); }
            set { SetValue(MouseDragModeProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so a double click changes nothing unless this is switched on.
        /// </summary>
        public static readonly DependencyProperty ChangeValueByMouseDoubleClickProperty =
            DependencyProperty.Register("ChangeValueByMouseDoubleClick", typeof(bool), typeof(MinMaxDisplayBarView), new PropertyMetadata(false));

        public bool ChangeValueByMouseDoubleClick
        {
            get { return (bool)GetValue(ChangeValueByMouseDoubleClickProperty); }
            set { SetValue(ChangeValueByMouseDoubleClickProperty, value); }
        }

        /// <summary>
        /// MinValue, MaxValue and CurrentValue must all be non-null for updateGUI to draw anything.
        /// If any is null, the previous drawing stays as it was.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double?), typeof(MinMaxDisplayBarView), new PropertyMetadata(0.0, updateGUI));

        public double? MinValue
        {
            get { return (double?)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double?), typeof(MinMaxDisplayBarView), new PropertyMetadata(10.0, updateGUI));

        public double? MaxValue
        {
            get { return (double?)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Registered without BindsTwoWayByDefault, so a double-click change reaches a binding
        /// source only if the binding asks for TwoWay mode.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty =
            DependencyProperty.Register("CurrentValue", typeof(double?), typeof(MinMaxDisplayBarView), new FrameworkPropertyMetadata(0.0, updateGUI));

        public double? CurrentValue
        {
            get { return (double?)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        /// <summary>
        /// Defaults to null; the shaded range appears only when both secondary values are set.
        /// setSecondaryValueByMouse assumes SecondaryValue1 is the lower of the two.
        /// </summary>
        public static readonly DependencyProperty SecondaryValue1Property =
            DependencyProperty.Register("SecondaryValue1", typeof(double?), typeof(MinMaxDisplayBarView), new FrameworkPropertyMetadata(null, updateGUI));

        public double? SecondaryValue1
        {
            get { return (double?)GetValue(SecondaryValue1Property); }
            set { SetValue(SecondaryValue1Property, value); }
        }

        public static readonly DependencyProperty SecondaryValue2Property =
            DependencyProperty.Register("SecondaryValue2", typeof(double?), typeof(MinMaxDisplayBarView), new FrameworkPropertyMetadata(null, updateGUI));

        public double? SecondaryValue2
        {
            get { return (double?)GetValue(SecondaryValue2Property); }
            set { SetValue(SecondaryValue2Property, value); }
        }

        public static readonly DependencyProperty SecondaryRangeBrushProperty =
            DependencyProperty.Register("SecondaryRangeBrush", typeof(Brush), typeof(MinMaxDisplayBarView), new PropertyMetadata(null, updateGUI));

        public Brush SecondaryRangeBrush
        {
            get { return (Brush)GetValue(SecondaryRangeBrushProperty); }
            set { SetValue(SecondaryRangeBrushProperty, value); }
        }

        /// <summary>
        /// Percentage of the bar's length at each end that counts as a warning zone. It has no
        /// change callback, so a new value shows only at the next updateGUI run caused by another
        /// property, load or resize.
        /// </summary>
        public static readonly DependencyProperty ShowWarningPercentageProperty =
            DependencyProperty.Register("ShowWarningPercentage", typeof(double?), typeof(MinMaxDisplayBarView), new PropertyMetadata(null));

        public double? ShowWarningPercentage
        {
            get { return (double?)GetValue(ShowWarningPercentageProperty); }
            set { SetValue(ShowWarningPercentageProperty, value); }
        }

        /// <summary>
        /// When true, it overrides every other warning setting and colors the whole bar.
        /// </summary>
        public static readonly DependencyProperty ShowWarningProperty =
            DependencyProperty.Register("ShowWarning", typeof(bool?), typeof(MinMaxDisplayBarView), new PropertyMetadata(null, updateGUI));

        public bool? ShowWarning
        {
            get { return (bool?)GetValue(ShowWarningProperty); }
            set { SetValue(ShowWarningProperty, value); }
        }

        public static readonly DependencyProperty ShowWarningIfLargerProperty =
            DependencyProperty.Register("ShowWarningIfLarger", typeof(double?), typeof(MinMaxDisplayBarView), new PropertyMetadata(null, updateGUI));

        public double? ShowWarningIfLarger
        {
            get { return (double?)GetValue(ShowWarningIfLargerProperty); }
            set { SetValue(ShowWarningIfLargerProperty, value); }
        }

        public static readonly DependencyProperty ShowWarningIfSmallerProperty =
            DependencyProperty.Register("ShowWarningIfSmaller", typeof(double?), typeof(MinMaxDisplayBarView), new PropertyMetadata(null, updateGUI));

        public double? ShowWarningIfSmaller
        {
            get { return (double?)GetValue(ShowWarningIfSmallerProperty); }
            set { SetValue(ShowWarningIfSmallerProperty, value); }
        }

        /// <summary>
        /// Decides at most one warning, with this precedence: ShowWarning true, then the larger
        /// threshold, then the smaller threshold, then the percentage zones. The thresholds are
        /// compared with the unclamped CurrentValue; the lifted comparisons are false when either
        /// side is null. The percentage test uses the clamped ratio. Example: ShowWarningPercentage
        /// 10 gives a bottom warning at ratio 0.05 (below 0.1) and a top warning at ratio 0.95
        /// (above 0.9).
        /// </summary>
        private void checkWarning(double currentValueRatio, out bool isTopWarning, out bool isBottomWarning, out bool isOverallWarning)
        {
            isTopWarning = false;
            isBottomWarning = false;
            isOverallWarning = false;

            if (ShowWarning != null && ShowWarning == true)
            {
                isOverallWarning = true;
                return;
            }

            if (ShowWarningIfLarger != null && CurrentValue > ShowWarningIfLarger)
            {
                isTopWarning = true;
                return;
            }

            if (ShowWarningIfSmaller != null && CurrentValue < ShowWarningIfSmaller)
            {
                isBottomWarning = true;
                return;
            }

            if (ShowWarningPercentage != null)
            {
                if (currentValueRatio < ShowWarningPercentage.Value / 100.0)
                {
                    isBottomWarning = true;
                    return;
                }

                if (currentValueRatio > 1 - ShowWarningPercentage.Value / 100.0)
                {
                    isTopWarning = true;
                    return;
                }
            }

            return;
        }
        #endregion

        #region Orientation

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(MinMaxDisplayBarView), new PropertyMetadata(Orientation.Vertical, updateGUI));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        #endregion

        #region GUI Updating

        /// <summary>
        /// Shared change callback for the dependency properties; it forwards to the instance
        /// method.
        /// </summary>
        private static void updateGUI(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MinMaxDisplayBarView)d).updateGUI();
        }

        /// <summary>
        /// The order matters: the rectangle reads the Y1/X1 coordinates just written to the
        /// secondary lines, and the warnings read the freshly computed currentValueRatio.
        /// </summary>
        private void updateGUI()
        {
            if (CurrentValue == null || MaxValue == null || MinValue == null)
            {
                return;
            }

            updateGUICalculateCurrentValues(CurrentValue.Value, MinValue.Value, MaxValue.Value);
            updateGUIValueLine(currentValueLine, currentValueRatio);
            updateGUIValueLine(secondaryValue1Line, currentSecondaryValue1Ratio);
            updateGUIValueLine(secondaryValue2Line, currentSecondaryValue2Ratio);
            updateGUISecondaryRangeRectangle();
            updateGUIWarnings();
        }

        /// <summary>
        /// currentValueForDisplay holds CurrentValue clamped into Min..Max; MouseDown reuses it to
        /// recompute the ratios.
        /// </summary>
        double currentValueForDisplay;
        double currentRange;

        /// <summary>
        /// Clamps the current value and converts all three values into ratios. If Max is not above
        /// Min by more than 1e-30, every ratio stays at 0.5, which avoids dividing by zero or by a
        /// negative range. Example: with Min 0 and Max 10, a current value of 12 clamps to 10 and
        /// gives ratio 1.0, while a secondary value of 15 gives 1.5 unclamped.
        /// </summary>
        private void updateGUICalculateCurrentValues(double aCurrentValue, double aMinValue, double aMaxValue)
        {
            this.currentValueForDisplay = aCurrentValue;
            currentValueForDisplay = Math.Min(currentValueForDisplay, aMaxValue);
            currentValueForDisplay = Math.Max(currentValueForDisplay, aMinValue);

            currentRange = aMaxValue - aMinValue;
            currentValueRatio = 0.5;
            currentSecondaryValue1Ratio = 0.5;
            currentSecondaryValue2Ratio = 0.5;
            if (currentRange > 1e-30)
            {
                currentValueRatio = (currentValueForDisplay - aMinValue) / currentRange;
                if (SecondaryValue1 != null)
                {
                    currentSecondaryValue1Ratio = (SecondaryValue1.Value - aMinValue) / currentRange;
                }
                if (SecondaryValue2 != null)
                {
                    currentSecondaryValue2Ratio = (SecondaryValue2.Value - aMinValue) / currentRange;
                }
            }
        }

        /// <summary>
        /// Vertical bars map ratio 1 to the top edge: y = height - ratio * height, so a height of
        /// 200 and ratio 0.25 give y 150. Horizontal bars use x = ratio * width. In both cases the
        /// line extends 1% past the canvas across the bar.
        /// </summary>
        private void updateGUIValueLine(Line aLine, double aRatio)
        {
            if (Orientation == Orientation.Vertical)
            {
                double aOffset = canvas.ActualWidth;
                aOffset = aOffset + aOffset / 100.0;

                aLine.X1 = 0;
                aLine.X2 = aOffset;
                aLine.Y1 = aLine.Y2 = canvas.ActualHeight - aRatio * canvas.ActualHeight;
            }
            else
            {
                double aOffset = canvas.ActualHeight;
                aOffset = aOffset + aOffset / 100.0;
                aLine.Y1 = 0;
                aLine.Y2 = aOffset;
                aLine.X1 = aLine.X2 = aRatio * canvas.ActualWidth;
            }
        }

        /// <summary>
        /// Must run after the secondary lines are placed, since it spans between their coordinates.
        /// Example, vertical: lines at Y 40 and Y 120 give top 40 and height 80, across the full
        /// canvas width.
        /// </summary>
        private void updateGUISecondaryRangeRectangle()
        {
            if (!bothSecondaryValuesAreSet())
            {
                secondaryRangeRectangle.Visibility = Visibility.Collapsed;
                return;
            }

            double top;
            double left;
            double width;
            double height;
            if (Orientation == Orientation.Vertical)
            {
                top = Math.Min(secondaryValue1Line.Y1, secondaryValue2Line.Y1);
                left = 0.0;
                width = canvas.ActualWidth;
                height = Math.Max(secondaryValue1Line.Y1, secondaryValue2Line.Y1) - top;
            }
            else
            {
                top = 0.0;
                left = Math.Min(secondaryValue1Line.X1, secondaryValue2Line.X1);
                width = Math.Max(secondaryValue1Line.X1, secondaryValue2Line.X1) - left;
                height = canvas.ActualHeight;
            }

            Canvas.SetTop(secondaryRangeRectangle, top);
            Canvas.SetLeft(secondaryRangeRectangle, left);
            secondaryRangeRectangle.Width = width;
            secondaryRangeRectangle.Height = height;
            secondaryRangeRectangle.Visibility = Visibility.Visible;
        }

        private bool bothSecondaryValuesAreSet()
        {
            return SecondaryValue1 != null && SecondaryValue2 != null;
        }

        /// <summary>
        /// Resets the gradient stop offsets on every run, keeping the 0.40 and 0.60 pairs that
        /// bound the middle band. In the non-overall cases, every stop except the end stops at 0.0
        /// and 1.0 is lime. An end stop turns semi-transparent red (alpha 200) only for its own
        /// warning, so the red fades into lime toward the band.
        /// </summary>
        private void updateGUIWarnings()
        {
            bool isTopWarning;
            bool isBottomWarning;
            bool isOverallWarning;
            checkWarning(currentValueRatio, out isTopWarning, out isBottomWarning, out isOverallWarning);

            Color vTopBottomColor =
                Color.FromArgb(
                    (byte)200,
                    (byte)255,
                    (byte)0,
                    (byte)0);

            Color vMiddleColor = Colors.Lime;

            topGradientStop.Offset = 0.0;
            topWarningGradientStop2.Offset = 0.40;
            topWarningGradientStop1.Offset = 0.40;
            middleGradientStop.Offset = 0.50;
            bottomWarningGradientStop1.Offset = 0.60;
            bottomWarningGradientStop2.Offset = 0.60;
            bottomGradientStop.Offset = 1.0;

            // An overall warning paints every stop red and returns before the per-end logic.
            if (isOverallWarning)
            {
                topGradientStop.Color = vTopBottomColor;
                topWarningGradientStop2.Color = vTopBottomColor;
                topWarningGradientStop1.Color = vTopBottomColor;
                middleGradientStop.Color = vTopBottomColor;
                bottomWarningGradientStop1.Color = vTopBottomColor;
                bottomWarningGradientStop2.Color = vTopBottomColor;
                bottomGradientStop.Color = vTopBottomColor;
                return;
            }

            topWarningGradientStop1.Color = vMiddleColor;
            middleGradientStop.Color = vMiddleColor;
            bottomWarningGradientStop1.Color = vMiddleColor;

            if (isBottomWarning)
            {
                bottomWarningGradientStop2.Color = vMiddleColor;
                bottomGradientStop.Color = vTopBottomColor;
            }
            else
            {
                bottomWarningGradientStop2.Color = vMiddleColor;
                bottomGradientStop.Color = vMiddleColor;
            }

            if (isTopWarning)
            {
                topWarningGradientStop2.Color = vMiddleColor;
                topGradientStop.Color = vTopBottomColor;
            }
            else
            {
                topWarningGradientStop2.Color = vMiddleColor;
                topGradientStop.Color = vMiddleColor;
            }
        }

        #endregion

        #region MouseInteraction

        /// <summary>
        /// MouseUp releases capture, which raises this event, so this is where a drag ends. A
        /// capture lost for any other reason ends the drag as well.
        /// </summary>
        private void MinMaxDisplayBarView_LostMouseCapture(object sender, MouseEventArgs e)
        {
            this.currentMouseDragMode = CurrentMouseDragMode.None;
        }

        /// <summary>
        /// In SecondaryRange mode, shows a resize cursor while captured or while hovering within
        /// tolerance of a secondary line. While hovering with no drag in progress,
        /// currentMouseDragMode is None, so setSecondaryValueByMouse returns without changing
        /// anything.
        /// </summary>
        private void MinMaxDisplayBarView_MouseMove(object sender, MouseEventArgs e)
        {
            Point aMouspoint = e.GetPosition(this);

            if (this.MouseDragMode == MinMaxMouseDragMode.SecondaryRange)
            {
                if (this.IsMouseCaptured || getMouseModeFromMousePosition(aMouspoint) != CurrentMouseDragMode.None)
                {
                    if (this.Orientation == Orientation.Vertical)
                    {
                        this.Cursor = Cursors.SizeNS;
                    }
                    else
                    {
                        this.Cursor = Cursors.SizeWE;
                    }

                    setSecondaryValueByMouse(aMouspoint);
                    return;
                }
            }

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Converts the pointer position to a value clamped to Min..Max and writes it to the
        /// secondary value being dragged. That write runs updateGUI through the property callback.
        /// Crossing the other line switches the target. Example: with S1 at 2 and S2 at 6, dragging
        /// S1 to 7 switches to Secondary2 and sets S2 to 7, leaving S1 at 2.
        /// </summary>
        private void setSecondaryValueByMouse(Point aMousePos)
        {
            if (!isMouseDragSecondaryPossible())
            {
                return;
            }

            if (this.currentMouseDragMode == CurrentMouseDragMode.None)
            {
                return;
            }

            double vNewValue = getValueAtMouse(aMousePos, MinValue.Value, MaxValue.Value);
            vNewValue = Math.Max(MinValue.Value, vNewValue);
            vNewValue = Math.Min(MaxValue.Value, vNewValue);

            if (vNewValue > SecondaryValue2)
            {
                this.currentMouseDragMode = CurrentMouseDragMode.Secondary2;
            }

            if (vNewValue < SecondaryValue1)
            {
                this.currentMouseDragMode = CurrentMouseDragMode.Secondary1;
            }

            if (this.currentMouseDragMode == CurrentMouseDragMode.Secondary1)
            {
                this.SecondaryValue1 = vNewValue;
            }
            else if (this.currentMouseDragMode == CurrentMouseDragMode.Secondary2)
            {
                this.SecondaryValue2 = vNewValue;
            }
        }

        /// <summary>
        /// Dragging needs drag mode SecondaryRange and all five values non-null, because the later
        /// code reads their .Value directly.
        /// </summary>
        private bool isMouseDragSecondaryPossible()
        {
            return
                this.MouseDragMode == MinMaxMouseDragMode.SecondaryRange
                && this.MinValue != null
                && this.MaxValue != null
                && this.CurrentValue != null
                && this.SecondaryValue1 != null
                && this.SecondaryValue2 != null;
        }

        /// <summary>
        /// Presses away from both secondary lines are ignored. Otherwise, capture keeps moves and
        /// the release coming to this control even outside its bounds. The ratios are recomputed
        /// from the current properties before the second hit test picks the drag target, and the
        /// pointer value is applied at once.
        /// </summary>
        private void MinMaxDisplayBarView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!isMouseDragSecondaryPossible())
            {
                return;
            }

            Point aMousePos = e.GetPosition(this);

            if (getMouseModeFromMousePosition(aMousePos) == CurrentMouseDragMode.None)
            {
                return;
            }

            this.CaptureMouse();

            updateGUICalculateCurrentValues(this.currentValueForDisplay, this.MinValue.Value, this.MaxValue.Value);

            this.currentMouseDragMode = getMouseModeFromMousePosition(aMousePos);
            setSecondaryValueByMouse(aMousePos);
        }

        /// <summary>
        /// Which secondary value an active drag writes; None means no drag is in progress.
        /// </summary>
        CurrentMouseDragMode currentMouseDragMode = CurrentMouseDragMode.None;

        enum CurrentMouseDragMode
        {
            None = 0, Secondary1, Secondary2
        }
        /// <summary>
        /// Hit-tests the pointer against the two secondary lines with a tolerance of 1/20 of the
        /// bar's length. Example: height 200 gives 10 px; S1 at ratio 0.3 sits at 140, and a
        /// pointer Y of 135 is 5 px away, so Secondary1 is chosen. The nearer line wins. On an
        /// exact tie, Secondary1 is chosen only when the pointer lies exactly on the current-value
        /// position; otherwise Secondary2 is chosen.
        /// </summary>
        private CurrentMouseDragMode getMouseModeFromMousePosition(Point aMousePos)
        {
            double mouseDelta;
            double range;
            if (Orientation == Orientation.Vertical)
            {
                range = canvas.ActualHeight;
                mouseDelta = aMousePos.Y;
            }
            else
            {
                range = canvas.ActualWidth;
                mouseDelta = range - aMousePos.X;
            }

            // Distances are measured as in a vertical bar, from the far edge; in horizontal mode
            // the mouse X is mirrored to match the line's drawn X position.
            double secondaryValuePos1 = range - currentSecondaryValue1Ratio * range;
            double secondaryValuePos2 = range - currentSecondaryValue2Ratio * range;
            double currentValuePos = range - currentValueRatio * range;

            // A tolerance proportional to the bar length keeps the grab zone the same fraction of
            // the bar at any size.
            double pixelTolerance = range / 20.0;

            double delta1 = Math.Abs(mouseDelta - secondaryValuePos1);
            double delta2 = Math.Abs(mouseDelta - secondaryValuePos2);
            double delta3 = Math.Abs(mouseDelta - currentValuePos);

            if (delta1 > pixelTolerance
                && delta2 > pixelTolerance)
            {
                return CurrentMouseDragMode.None;
            }

            if (delta1 == delta2)
            {
                if (delta3 <= 0)
                {
                    return CurrentMouseDragMode.Secondary1;
                }
                return CurrentMouseDragMode.Secondary2;
            }
            if (delta1 < delta2)
            {
                return CurrentMouseDragMode.Secondary1;
            }
            return CurrentMouseDragMode.Secondary2;
        }

        /// <summary>
        /// Maps the pointer linearly back to a value in the same direction the lines are drawn,
        /// without clamping. Example, vertical: height 200 and Y 50 give ratio 0.75, which is 7.5
        /// for the range 0..10. A canvas of zero size leaves the ratio at 1, returning MaxValue.
        /// </summary>
        private double getValueAtMouse(Point aMousePos, double aMinValue, double aMaxValue)
        {
            double aMouseDeltaX = aMousePos.X;
            double aMouseDeltaY = aMousePos.Y;

            double vRatio = 1.0;
            if (Orientation == Orientation.Vertical)
            {
                if (canvas.ActualHeight > 1e-10)
                {
                    vRatio = 1.0 - aMouseDeltaY / canvas.ActualHeight;
                }
            }
            else
            {
                if (canvas.ActualWidth > 1e-10)
                {
                    // Horizontal mode uses an x/width mapping, so the value rises toward
                    // the right edge, as the lines are drawn.
                    vRatio = aMouseDeltaX / canvas.ActualWidth;
                }
            }

            return aMinValue + (aMaxValue - aMinValue) * vRatio;
        }

        /// <summary>
        /// Releasing capture raises LostMouseCapture, which clears the drag mode.
        /// </summary>
        private void MinMaxDisplayBarView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.ReleaseMouseCapture();
        }

        /// <summary>
        /// Sets CurrentValue to the unclamped value under the pointer. The display still clamps it,
        /// but the property and any binding receive the raw value, for example -1 when the click
        /// lands just past the Min edge.
        /// </summary>
        private void MinMaxDisplayBarView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!ChangeValueByMouseDoubleClick)
            {
                return;
            }

            if (MinValue == null || MaxValue == null)
            {
                return;
            }

            Point aMousePos = e.GetPosition(this);

            double aValueAtMouse = getValueAtMouse(aMousePos, MinValue.Value, MaxValue.Value);
            CurrentValue = aValueAtMouse;
        }

        #endregion
    }
}
