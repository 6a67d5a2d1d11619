// Stand-in for SciChart (the WPF chart library is a renderer and is not served): chart modifiers
// with their settings and overridable mouse hooks; the zoom and pan bases move no axis.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Core.Utility.Mouse
{
    public enum MouseModifier { None, Shift, Ctrl, Alt }

    public class ModifierMouseArgs
    {
        public Point MousePoint { get; set; }
        public bool IsMaster { get; set; } = true;
        public MouseModifier Modifier { get; set; }
        public int Delta { get; set; }
    }
}

namespace SciChart.Charting.ChartModifiers
{
    public interface IChartModifier
    {
    }

    public interface IChartModifierSurface : IInputElement
    {
        bool CaptureMouse();
        void ReleaseMouseCapture();
    }

    public abstract class ChartModifierBase : ContentControl, IChartModifier
    {
        public ExecuteOn ExecuteOn { get; set; }
        public ISciChartSurface ParentSurface { get; set; }
        public IChartModifierSurface ModifierSurface => (ParentSurface as SciChartSurfaceBase)?.ModifierSurface;

        public virtual void OnModifierMouseDown(ModifierMouseArgs e) { }
        public virtual void OnModifierMouseMove(ModifierMouseArgs e) { }
        public virtual void OnModifierMouseUp(ModifierMouseArgs e) { }
        public virtual void OnModifierMouseWheel(ModifierMouseArgs e) { }
    }

    public class ModifierGroup : ChartModifierBase
    {
        public ObservableCollection<IChartModifier> ChildModifiers { get; } = new ObservableCollection<IChartModifier>();
    }

    /// <summary>
    /// SciChart's RubberBandXyZoomModifier handles the mouse itself and zooms the axes after a
    /// drag, while this class overrides no mouse hook, so a drag does nothing and PerformZoom runs
    /// only when called directly.
    /// </summary>
    public class RubberBandXyZoomModifier : ChartModifierBase
    {
        public bool IsXAxisOnly { get; set; }
        public virtual void PerformZoom(Point startPoint, Point endPoint) { }
    }

    /// <summary>
    /// SciChart's ZoomPanModifier pans on a mouse drag; here no hook ever calls Pan.
    /// </summary>
    public class ZoomPanModifier : ChartModifierBase
    {
        public ClipMode ClipModeX { get; set; }
        public virtual void Pan(Point currentPoint, Point lastPoint, Point startPoint) { }
    }

    public class MouseWheelZoomModifier : ChartModifierBase
    {
        public XyDirection XyDirection { get; set; }
    }

    public class LegendModifier : ChartModifierBase
    {
        public bool ShowLegend { get; set; }
        public Orientation Orientation { get; set; }
        public bool ShowVisibilityCheckboxes { get; set; }
    }

    public static class CursorModifier
    {
        public static readonly DependencyProperty AxisLabelTemplateProperty = DependencyProperty.RegisterAttached(
            "AxisLabelTemplate", typeof(DataTemplate), typeof(CursorModifier), new PropertyMetadata(null));
        public static readonly DependencyProperty AxisLabelContainerStyleProperty = DependencyProperty.RegisterAttached(
            "AxisLabelContainerStyle", typeof(Style), typeof(CursorModifier), new PropertyMetadata(null));

        public static void SetAxisLabelTemplate(DependencyObject element, DataTemplate value) => element.SetValue(AxisLabelTemplateProperty, value);
        public static void SetAxisLabelContainerStyle(DependencyObject element, Style value) => element.SetValue(AxisLabelContainerStyleProperty, value);
    }
}
