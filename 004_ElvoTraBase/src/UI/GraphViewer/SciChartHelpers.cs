using System.Linq;
using System.Windows;
using SciChart.Charting.Visuals;

namespace ElvoTra.Base.UI.GraphViewer
{
    internal static class SciChartHelpers
    {
        /// <summary>
        /// Forces a full template, load and layout pass on a surface that was never shown, so it
        /// can be rendered to a bitmap at the given size.
        /// </summary>
        public static void EnableRenderingIfNeverShown(SciChartSurface surface, double width, double height)
        {
            if (surface.IsLoaded)
                return;

            surface.RenderPriority = RenderPriority.Immediate; // Prevents intermediate LayoutTransform Rendering
            surface.ApplyTemplate();
            surface.OnLoad();

            // Raise the loaded event on all annotations else they don't appear when exporting to PNG
            if (surface.Annotations != null)
            {
                foreach (var uiElement in surface.Annotations.OfType<FrameworkElement>())
                    uiElement.RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent));
            }

            // Perform a full layout update so it's ready for export, even if a tab is not active
            var elementSize = new Size(width, height);
            surface.Measure(elementSize);
            surface.Arrange(new Rect(new Point(0.0, 0.0), elementSize));
            // The layout and invalidate pass runs three times; later passes pick up sizes that are
            // known only after earlier passes.
            surface.UpdateLayout();
            surface.InvalidateElement();
            surface.UpdateLayout();
            surface.InvalidateElement();
            surface.UpdateLayout();
        }

        public static void FixSciChartProblemsOnLoaded(SciChartSurface surface)
        {
            // After the element is loaded, set render priority to Normal.
            surface.RenderPriority = RenderPriority.Immediate;
            surface.UpdateLayout();
            surface.RenderPriority = RenderPriority.Normal; // Allow rendering...
        }
    }
}
