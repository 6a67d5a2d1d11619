/*
 * Draws a text label on a filled light box in a matrix, positioned by one of four anchor corners.
 * The text is measured, padded on every side, and placed as a rectangle whose anchor corner sits
 * on the given pixel. A rectangle that sticks only partly out of the image is then pushed back
 * inside, and finally the box is filled and the text drawn in black.
 */
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    internal static class DrawElementTextDrawer
    {
        public static void DrawLabelWithBackground(Mat aMat, string aLabel, PixelIndex aPosition, TextAnchor aAnchor)
        {
            var thickness = 1;
            var fontScale = 1.0;
            var font = HersheyFonts.HersheyPlain;

            var textSize = Cv2.GetTextSize(aLabel, font, fontScale, thickness, out int baseline);

            var padding = 2;
            // Adds the 2-pixel padding to both sides; e.g. text measured as 50x10 gives a 54x14
            // box.
            textSize = new OpenCvSharp.Size(textSize.Width + 2 * padding, textSize.Height + 2 * padding);

            var labelDrawRect = calculateTargetRectWithAnchor(aPosition, textSize, aAnchor);
            labelDrawRect = moveRectangleIntoRangeIfOnBorder(aMat.Size(), labelDrawRect);

            // A negative thickness fills the rectangle instead of outlining it; the fourth
            // component is 200 rather than 255.
            aMat.Rectangle(labelDrawRect, new Scalar(255, 255, 255, 200), thickness: -1);

            // PutText places text by its bottom-left point, so the baseline is set one padding
            // above the box bottom; a box at top 30 with height 14 puts it at y 42.
            var point = new OpenCvSharp.Point(labelDrawRect.Left + padding, labelDrawRect.Top + labelDrawRect.Height - padding);
            var textColor = new Scalar(0, 0, 0, 255);

            aMat.PutText(aLabel, point, font, fontScale, textColor, thickness, LineTypes.AntiAlias);
        }

        private static Rect calculateTargetRectWithAnchor(PixelIndex aPosition, OpenCvSharp.Size aSize, TextAnchor aAnchor)
        {
            Rect rect;
            
            // The anchor names the rectangle corner that sits on the position; the last branch
            // covers BottomRight. E.g. position (100,50) and size 54x14 with TopRight gives x 46,
            // y 50.
            if (aAnchor == TextAnchor.TopLeft)
                rect = new Rect(aPosition.X, aPosition.Y, aSize.Width, aSize.Height);
            else if (aAnchor == TextAnchor.TopRight)
                rect = new Rect(aPosition.X - aSize.Width, aPosition.Y, aSize.Width, aSize.Height);
            else if (aAnchor == TextAnchor.BottomLeft)
                rect = new Rect(aPosition.X, aPosition.Y - aSize.Height, aSize.Width, aSize.Height);
            else
                rect = new Rect(aPosition.X - aSize.Width, aPosition.Y - aSize.Height, aSize.Width, aSize.Height);

            return rect;
        }

        private static Rect moveRectangleIntoRangeIfOnBorder(OpenCvSharp.Size aSize, Rect aRect)
        {
            // A side is clamped only if the box is within 5 pixels of still touching the image: at
            // X -10 with width 54 the right edge is 44, so X moves to 0; at X -70 the right edge
            // -16 plus 5 stays below 0 and the box is left off-screen.
            var tresholdPixels = 5;
            var isBorderLeft = (aRect.X < 0) && !(aRect.X + aRect.Width + tresholdPixels < 0);
            var isBorderRight = (aRect.X + aRect.Width > aSize.Width) && (aRect.X - tresholdPixels < aSize.Width);

            // Left wins over right, so a box wider than the image is aligned to the left edge; the
            // vertical pass below runs separately on the result.
            if (isBorderLeft)
                aRect = new Rect(0, aRect.Y, aRect.Width, aRect.Height);
            else if (isBorderRight)
                aRect = new Rect(aSize.Width - aRect.Width, aRect.Y, aRect.Width, aRect.Height);

            var isBorderTop = (aRect.Y < 0) && !(aRect.Y + aRect.Height + tresholdPixels  < 0);
            var isBorderBottom = (aRect.Y + aRect.Height > aSize.Height) && (aRect.Y - tresholdPixels < aSize.Height);

            if (isBorderTop)
                aRect = new Rect(aRect.X, 0, aRect.Width, aRect.Height);
            else if (isBorderBottom)
                aRect = new Rect(aRect.X, aSize.Height - aRect.Height, aRect.Width, aRect.Height);

            return aRect;
        }

        public enum TextAnchor
        {
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }
    }
}
