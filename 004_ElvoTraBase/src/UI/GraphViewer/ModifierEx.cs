/*
 * Extends three SciChart mouse modifiers so that a manual zoom or pan through them switches off
 * the view model's automatic rezoom on data change, keeping the view the user chose. Rubber-band
 * zoom runs on the left button, and only in Zoom mouse mode. Panning runs on the right button. The
 * wheel zooms Y alone, or X with Shift held. Each modifier reaches the view model through the
 * view's GraphViewerVMOrNull and skips the model work when it is null.
 */
using System.Windows;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace ElvoTra.Base.UI.GraphViewer
{
    public class ZoomModifierEx : RubberBandXyZoomModifier
    {
        private readonly GraphViewerView myView;
        public ZoomModifierEx(GraphViewerView aView)
        {
            myView = aView;
            ExecuteOn = ExecuteOn.MouseLeftButton;
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if (myView.GraphViewerVMOrNull == null)
                return;

            if (myView.GraphViewerVMOrNull.CurrentMouseMode != MouseMode.Zoom)
                return;

            // When the event is not the master one, for example when it is shared from another
            // surface, only X is zoomed.
            IsXAxisOnly = !e.IsMaster;
            base.OnModifierMouseDown(e);
        }

        public override void PerformZoom(Point startPoint, Point endPoint)
        {
            base.PerformZoom(startPoint, endPoint);
            if (myView.GraphViewerVMOrNull != null)
            {
                myView.GraphViewerVMOrNull.AutoZoomXAxisOnDataChange = false;
                myView.GraphViewerVMOrNull.AutoZoomYAxisOnDataChange = false;
            }
        }
    }

    internal class ZoomPanModifierEx : ZoomPanModifier
    {
        private readonly GraphViewerView graphViewerView;

        public ZoomPanModifierEx(GraphViewerView aGraphViewerView)
        {
            graphViewerView = aGraphViewerView;
            // ClipMode.None lets the X axis pan past the data extents.
            ClipModeX = ClipMode.None;
            ExecuteOn = ExecuteOn.MouseRightButton;
        }

        public override void Pan(Point currentPoint, Point lastPoint, Point startPoint)
        {
            base.Pan(currentPoint, lastPoint, startPoint);
            if (graphViewerView.GraphViewerVMOrNull != null)
            {
                graphViewerView.GraphViewerVMOrNull.AutoZoomXAxisOnDataChange = false;
                graphViewerView.GraphViewerVMOrNull.AutoZoomYAxisOnDataChange = false;
            }
        }
    }

    public class MouseWheelZoomModifierEx : MouseWheelZoomModifier
    {
        private readonly GraphViewerView graphViewerView;

        public MouseWheelZoomModifierEx(GraphViewerView aGraphViewerView)
        {
            graphViewerView = aGraphViewerView;
        }

        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            // Only plain and Shift wheel events zoom; with any other modifier the base handler is
            // not called and nothing happens.
            if (e.Modifier == MouseModifier.None)
            {
                XyDirection = XyDirection.YDirection;
                if (graphViewerView.GraphViewerVMOrNull != null)
                    graphViewerView.GraphViewerVMOrNull.AutoZoomYAxisOnDataChange = false;
                base.OnModifierMouseWheel(e);
            }
            else if (e.Modifier == MouseModifier.Shift)
            {
                // Prevent Auto Rescale for both Shift+MousWheel and MousWheel
                XyDirection = XyDirection.XDirection;
                // Shift is cleared on the event before the base call, so the base handler receives
                // an unmodified wheel event.
                e.Modifier = MouseModifier.None;
                if (graphViewerView.GraphViewerVMOrNull != null)
                    graphViewerView.GraphViewerVMOrNull.AutoZoomXAxisOnDataChange = false;
                base.OnModifierMouseWheel(e);
            }
        }
    }
}
