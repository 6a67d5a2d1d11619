/*
 * Renders a DrawElementCross into an OpenCV Mat. The element position is mapped through an affine
 * transform to pixel coordinates, and two lines are drawn through that point. If the cross has a
 * label, it is placed just up and to the left of the center through DrawElementTextDrawer.
 */
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    internal static class DrawElementCrossDrawer
    {
        public static void DrawCrossElement(DrawElementCross aCross, Mat aMat, AffineTransformator aAffine)
        {
            RealPositionXYZ pos = aAffine.Transform(aCross.Position);
            // Fractional coordinates are truncated toward zero rather than rounded, so 10.9
            // becomes pixel 10.
            PixelIndex pixelPos = new PixelIndex((int)pos.X, (int)pos.Y);

            var size = System.Math.Max(2, aCross.SizePX);

            drawCross(aMat, aCross, size, pixelPos);

            if (aCross.Label != null)
            {
                var textPos = new PixelIndex(pixelPos.X - 3, pixelPos.Y - 3);
                DrawElementTextDrawer.DrawLabelWithBackground(aMat, aCross.Label, textPos, DrawElementTextDrawer.TextAnchor.BottomRight);
            }
        }

        /// <summary>
        /// Example: a Plus cross of size 7 at (100, 50) draws the lines (93,50)-(107,50) and
        /// (100,43)-(100,57). An X cross at the same point uses the diagonals (93,43)-(107,57) and
        /// (107,43)-(93,57).
        /// </summary>
        private static void drawCross(Mat aMat, DrawElementCross aCross, int aSizePX, PixelIndex aPixelPos)
        {
            Point p0, p1; 
            Point p2; 
            Point p3;
            if (aCross.Orientation == DrawElementCross.CrossOrientation.X)
            {
                p0 = new Point(aPixelPos.X - aSizePX, aPixelPos.Y - aSizePX);
                p1 = new Point(aPixelPos.X + aSizePX, aPixelPos.Y + aSizePX);
                p2 = new Point(aPixelPos.X + aSizePX, aPixelPos.Y - aSizePX);
                p3 =  new Point(aPixelPos.X - aSizePX, aPixelPos.Y + aSizePX);

            }
            else
            {
                p0 = new Point(aPixelPos.X - aSizePX, aPixelPos.Y);
                p1 = new Point(aPixelPos.X + aSizePX, aPixelPos.Y);
                p2 = new Point(aPixelPos.X , aPixelPos.Y - aSizePX);
                p3 =  new Point(aPixelPos.X , aPixelPos.Y + aSizePX);
            }

                // OpenCV keeps color images in BGR channel order, so the WPF color channels are
                // reordered to B, G, R, A.
                Scalar color = new Scalar(
                    aCross.Color.B,
                    aCross.Color.G,
                    aCross.Color.R,
                    aCross.Color.A
                );

                aMat.Line(p0, p1, color, aCross.LineThicknessPX);
                aMat.Line(p2, p3, color, aCross.LineThicknessPX);
        }
    }
}
