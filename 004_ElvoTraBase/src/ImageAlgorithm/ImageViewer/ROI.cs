/*
 * Defines an immutable rectangle with a positive size that compares by value on its four fields,
 * plus records that pair it, or a region given by the points LT, LB and RB, with a
 * DisplaySizePixel.
 */
using System;
using System.Windows;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    public record ROI3PointsAndDisplaySize(ROI3Points ROI, DisplaySizePixel DisplaySize);
    public record ROI3Points(RealPositionXY LT, RealPositionXY LB, RealPositionXY RB);
    public record ROIAndDisplaySize(ROI ROI, DisplaySizePixel DisplaySize);

    public class ROI
    {
        public readonly double Left;
        public readonly double Top;
        public readonly double Width;
        public readonly double Height;

        public ROI(double Left, double Top, double Width, double Height)
        {
            // Zero or negative sizes are rejected, while Left and Top may be any value, including
            // negative.
            if(Width <= 0 || Height <= 0)
            {
                throw new ArgumentOutOfRangeException("Width and Height must be > 0");
            }

            this.Left = Left;
            this.Top = Top;
            this.Width = Width;
            this.Height = Height;
        }

        /// <summary>
        /// Computed on each read; for example, Left 10 and Width 5 give Right 15.
        /// </summary>
        public double Right { get => Left + Width; }
        public double Bottom { get => Top + Height; }

        public override bool Equals(object obj)
        {
            if(!(obj is ROI other))
            {
                return false;
            }

            // Doubles are compared exactly, so values that differ only by rounding are not equal.
            return (
                this.Left == other.Left &&
                this.Top == other.Top &&
                this.Width == other.Width &&
                this.Height == other.Height);
        }

        public override int GetHashCode()
        {
            return 263 * Left.GetHashCode()
                + 293 * Top.GetHashCode()
                + 409 * Width.GetHashCode()
                + 617 * Height.GetHashCode();
        }
    }
}
