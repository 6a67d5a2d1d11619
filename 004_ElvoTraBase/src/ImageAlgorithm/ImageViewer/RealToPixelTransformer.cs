/*
 * Converts between real ROI coordinates and display pixels. The ROI's Left..Right and Top..Bottom
 * ranges are paired with 0..Width and 0..Height of the display and passed to ValueMapping.
 */
namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    public static class RealToPixelTransformer
    {
        public static PixelIndex RealPositionToDisplayPixel(RealPositionXY aPos, ROIAndDisplaySize aROIAndDisplaySize)
        {
            GetDisplayRanges(aROIAndDisplaySize, out var DisplayXRange, out var DisplayYRange);
            GetROIRanges(aROIAndDisplaySize, out var ROIXRange, out var ROIYRange);
           
            double dispX = ValueMapping.MapValueInRange(aPos.X, ROIXRange, DisplayXRange);
            double dispY = ValueMapping.MapValueInRange(aPos.Y, ROIYRange, DisplayYRange);
            // The int casts truncate toward zero.
            return new PixelIndex((int)dispX, (int)dispY);
        }

        public static RealPositionXY DisplayPixelToRealPosition(PixelIndex aPix, ROIAndDisplaySize aROIAndDisplaySize)
        {
            GetDisplayRanges(aROIAndDisplaySize, out var DisplayXRange, out var DisplayYRange);
            GetROIRanges(aROIAndDisplaySize, out var ROIXRange, out var ROIYRange);

            double posX = ValueMapping.MapValueInRangeKeepSign(aPix.X, DisplayXRange.Min, DisplayXRange.Max, ROIXRange.Min, ROIXRange.Max);
            double posY = ValueMapping.MapValueInRangeKeepSign(aPix.Y, DisplayYRange.Min, DisplayYRange.Max, ROIYRange.Min, ROIYRange.Max);
            return new RealPositionXY(posX, posY);
        }

        /// <summary>
        /// Uses the width ratio for any axis. Example: ROI width 50 on a 200-pixel display gives
        /// factor 0.25, so 40 pixels are 10 units.
        /// </summary>
        public static double DisplayDistanceToRealDistance(double aDistance, ROIAndDisplaySize aROIAndDisplaySize)
        {
            double factor = aROIAndDisplaySize.ROI.Width / aROIAndDisplaySize.DisplaySize.Width;
            return aDistance * factor;
        }

        /// <summary>
        /// Display ranges start at 0 and end at the full width or height in pixels.
        /// </summary>
        private static void GetDisplayRanges(
            ROIAndDisplaySize aROIAndDisplaySize,
            out DoubleRange DisplayXRange,
            out DoubleRange DisplayYRange)
        {
            int dispX_size = aROIAndDisplaySize.DisplaySize.Width;
            int dispY_size = aROIAndDisplaySize.DisplaySize.Height;

            DisplayXRange = new DoubleRange(0, dispX_size);
            DisplayYRange = new DoubleRange(0, dispY_size);
        }

        /// <summary>
        /// ROI ranges run from Left to Right and from Top to Bottom in real units.
        /// </summary>
        private static void GetROIRanges(
            ROIAndDisplaySize aROIAndDisplaySize,
            out DoubleRange ROIXRange,
            out DoubleRange ROIYRange
            )
        {
            ROIXRange = new DoubleRange(aROIAndDisplaySize.ROI.Left, aROIAndDisplaySize.ROI.Right);
            ROIYRange = new DoubleRange(aROIAndDisplaySize.ROI.Top, aROIAndDisplaySize.ROI.Bottom);
        }
    }
}
