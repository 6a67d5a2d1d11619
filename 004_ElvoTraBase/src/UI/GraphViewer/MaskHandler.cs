/*
 * Lets the user drag out a mask range along the chart's X axis. In mask mouse mode, a left-button
 * press stores the X data value under the pointer in aStartValue and captures the mouse. While the
 * button is held, each move reports the interim range to the view through MaskChanging and shows
 * it in the cursor label. Release commits the range through MaskChanged. aStartValue is the shared
 * drag state: it is non-null only between a press and either the release or the loss of capture.
 */
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;
using System;
using System.Windows;
using System.Windows.Input;

namespace ElvoTra.Base.UI.GraphViewer
{
    public class MaskHandler : ChartModifierBase
    {
        private readonly GraphViewerView myView;
        /// <summary>
        /// X data value where the current drag began, or null when no drag is in progress; release
        /// and capture loss reset it.
        /// </summary>
        private double? aStartValue;

        public MaskHandler(GraphViewerView aView)
        {
            myView = aView;
            myView.visibleXAxis.VisibleRangeChanged += (x, t) => xAxis_VisibleRangeChanged(x, t);
        }

        private void mouseCaptureLostHandler(object sender, MouseEventArgs e)
        {
            // Does nothing unless a drag is open. Otherwise it drops the start and reports a
            // zero-width 0..0 range through MaskChanging instead of committing anything through
            // MaskChanged.
            if (!aStartValue.HasValue)
            {
                return;
            }

            // the mouse capture was lost e.g. we just released the mouse at the border of scichart
            aStartValue = null;

            myView.MaskChanging(new DoubleRange(0, 0));
        }

        /// <summary>
        /// Converts the pointer from the modifier's root grid into X axis coordinates and hit-tests
        /// the axis to get the data value there. Only X carries meaning; Y is always 0.
        /// </summary>
        private Point? getMouseRealPosition(ModifierMouseArgs e)
        {
            Point mousePosInAbsolut = ParentSurface.RootGrid.TranslatePoint(e.MousePoint,  myView.sciChart.XAxis);
            var hitInfo             = myView.sciChart.XAxis.HitTest(mousePosInAbsolut);

            return new Point((double)hitInfo.DataValue, 0);
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if (!myView.IsMaskMouseMode())
            {
                return;
            }
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Point? position = getMouseRealPosition(e);
            if (!position.HasValue)
            {
                return;
            }

            // Only the master modifier takes capture, so the drag keeps receiving events when the
            // pointer leaves the chart; OnModifierMouseUp releases it under the same condition.
            if (e.IsMaster)
            {
                ModifierSurface.CaptureMouse();
            }

            aStartValue = position.Value.X;

            base.OnModifierMouseDown(e);
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            // The finally block writes this to XCursorLabel whatever happens below, so an early
            // return still leaves N/A or the plain X value. The base handler runs only when no
            // return is taken.
            string position = "N/A";

            try
            {
                Point? mousePos = getMouseRealPosition(e);
                if (!mousePos.HasValue)
                {
                    return;
                }

                position = mousePos.Value.X.ToStringInvariant("F2");

                if (myView.IsMaskMouseMode())
                {
                    if (Mouse.LeftButton != MouseButtonState.Pressed)
                    {
                        return;
                    }

                    if (!aStartValue.HasValue)
                    {
                        return;
                    }
                    
                    double valueX = mousePos.Value.X;
                    // The range is passed unordered, start first; only the label below sorts it.
                    // Example: start 12.5 with the pointer at 10 gives MaskChanging(12.5, 10) and
                    // the label 10.00 <-> 12.50.
                    myView.MaskChanging(new DoubleRange(aStartValue.Value, valueX));

                    double minX = Math.Min(aStartValue.Value, valueX);
                    double maxX = Math.Max(aStartValue.Value, valueX);
                    position    = minX.ToStringInvariant("F2") + " <-> " + maxX.ToStringInvariant("F2");
                }
            }
            finally
            {
                myView.XCursorLabel = position;
            }
            base.OnModifierMouseMove(e);
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            try
            {
                Point? mousePos = getMouseRealPosition(e);
                if (!mousePos.HasValue)
                {
                    return;
                }

                double valueX = mousePos.Value.X;

                // A click without a drag, where the release lands on the start value, commits
                // nothing.
                if (!aStartValue.HasValue || aStartValue.Value == valueX)
                {
                    return;
                }

                // The view is asked to update only when the view model is in SetMask mode; a
                // missing view model counts as not.
                bool updateView = myView.GraphViewerVMOrNull?.CurrentMouseMode == MouseMode.SetMask;
                myView.MaskChanged(new DoubleRange(aStartValue.Value, valueX), updateView);
            }
            finally
            {
                // Runs on every exit, including early returns, so the drag state never outlives
                // the release and capture is handed back.
                aStartValue = null;
                if (e.IsMaster)
                {
                    ModifierSurface.ReleaseMouseCapture();
                }
            }
            base.OnModifierMouseUp(e);
        }

        private static void xAxis_VisibleRangeChanged(object sender, SciChart.Charting.Visuals.Events.VisibleRangeChangedEventArgs e)
        {
        }
    }
}
