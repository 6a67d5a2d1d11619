/*
 * Computes a pixel rectangle inside an image from percentages. The center is given as two
 * percentages mapped into the range from -1 to +1, and the width and height are percentages of the
 * image size.
 */
using System;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.RectangleHelper
{
    public class RectangleZoomer
    {
        /// <summary>
        /// Immutable holder for the four percentage values passed to CreateZoomedRectangle.
        /// </summary>
        public class RectPercentage
        {
            public RectPercentage(float aCenterXPercentage, float aCenterYPercentage, float aWidthPercentage, float aHeightPercentage)
            {
                CenterXPercentage = aCenterXPercentage;
                CenterYPercentage = aCenterYPercentage;
                WidthPercentage = aWidthPercentage;
                HeightPercentage = aHeightPercentage;
            }

            public float CenterXPercentage { get; }
            
            public float CenterYPercentage { get; }
            
            public float WidthPercentage { get; }
            
            public float HeightPercentage { get; }
        }

        /// <summary>
        /// creates a zommedRect from a given size and a RectPercentage
        /// </summary>
        /// <param name="aSize">size of the image the zoomedRect should be created from</param>
        /// <param name="aRectPercentage">an object with center, width and height percentages</param>
        public static Rect CreateZoomedRectangle(ImageSizePixel aSize, RectPercentage aRectPercentage)
        {
            double centerXPercentageMapped = ValueMapping.MapPercentageToMinusOnePlusOne(aRectPercentage.CenterXPercentage);
            double centerYPercentageMapped = ValueMapping.MapPercentageToMinusOnePlusOne(aRectPercentage.CenterYPercentage);

            // A mapped value of -1 puts the center on the left or top edge, 0 in the middle, and
            // +1 on the right or bottom edge.
            double centerX = aSize.Width / 2.0 + centerXPercentageMapped * (aSize.Width / 2.0);
            double centerY = aSize.Height / 2.0 + centerYPercentageMapped * (aSize.Height / 2.0);

            double widthPercentage = aRectPercentage.WidthPercentage / 100.0f;
            double heightPercentage = aRectPercentage.HeightPercentage / 100.0f;

            double calculatedWidth = widthPercentage * aSize.Width;
            double calculatedHeight = heightPercentage * aSize.Height;

            // Example: a 1000x800 image with mapped centers of 0, width 50 percent and height 25
            // percent gives center (500, 400), size 500x200, and Rect(250, 300, 500, 200). The
            // result is not clipped to the image, and Math.Round rounds halves to the nearest even
            // integer.
            return new Rect((int)Math.Round(centerX - calculatedWidth / 2),
                            (int)Math.Round(centerY - calculatedHeight / 2),
                            (int)Math.Round(calculatedWidth),
                            (int)Math.Round(calculatedHeight));
        }
    }
}
