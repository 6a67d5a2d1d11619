/*
 * Holds a rectangle as three corner points, a line thickness in pixels, a stroke color and an
 * optional fill color. Each setter stores the value and raises the change notification only when
 * the new value differs, so assigning an equal value causes no repaint.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    public class DrawElementRectangle : DrawElementBase
    {
        /// <summary>
        /// All three corners start at the origin, so a new rectangle is degenerate until they are
        /// set.
        /// </summary>
        private RealPositionXY leftTop = new(0, 0);
        private RealPositionXY leftBottom= new(0,0);
        private RealPositionXY bottomRight = new(0, 0);
        private int lineThicknessPX = 1;

        private Color stroke = Colors.Red;
        private Color? fill = null;

        /// <summary>
        /// The three corners serve as the element's extents when a viewer computes the region to
        /// zoom to.
        /// </summary>
        public override IEnumerable<RealPositionXY> POIs => new[] { LeftTop, LeftBottom, BottomRight};

        public RealPositionXY LeftTop { get => leftTop; set { if (leftTop != value) { leftTop = value; sendOnChanged(); } } }
        public RealPositionXY LeftBottom { get => leftBottom; set { if (leftBottom != value) { leftBottom = value; sendOnChanged(); } } }
        public RealPositionXY BottomRight { get => bottomRight; set { if (bottomRight != value) { bottomRight = value; sendOnChanged(); } } }
        public int LineThicknessPX { get => lineThicknessPX; set { if (lineThicknessPX != value) { lineThicknessPX = value; sendOnChanged(); } } }

        public Color Stroke { get => stroke; set { if (stroke != value) { stroke = value; sendOnChanged(); } } }
        /// <summary>
        /// Nullable comparison treats two nulls as equal, so clearing an already empty fill raises
        /// nothing.
        /// </summary>
        public Color? Fill { get => fill; set { if (fill != value) { fill = value; sendOnChanged(); } } }
    }

    internal static class DrawElementRectangleDrawer
    {
        public static void DrawRectangleElement(DrawElementRectangle aRect, Mat aMat, AffineTransformator aAffine)
        {
            throw new NotImplementedException("Rectangle muss über 3 Punkte definiert werden");
        }
    }
}
