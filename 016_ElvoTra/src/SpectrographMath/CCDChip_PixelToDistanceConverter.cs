/*
 * Converts between detector pixel indices and positions in micrometres along the chip's x axis,
 * measured from an optical-center pixel. CCDPixelsInfos checks and holds the chip geometry. The
 * converter copies only the x pixel count and pixel width from it, plus a center pixel, and
 * implements IOpticalRangeToPixelConversion explicitly, so callers reach the conversions only
 * through that interface. Position in µm is (pixel − center) × width, and the reverse direction
 * adds the center back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ElvoTra.SpectrographMath
{
    [ExcludeFromCodeCoverage]
    public class CCDPixelsInfos
    {
        public readonly int NumberOfXPixels;
        public readonly int NumberOfYPixels;
        public readonly float PixelWidth_um;
        public readonly float PixelHeight_um;

        /// <summary>
        /// Zero or negative counts and sizes are rejected here, so later divisions by the pixel
        /// width can never divide by zero.
        /// </summary>
        public CCDPixelsInfos(int numberOfXPixels, int numberOfYPixels, float pixelWidth_um, float pixelHeight_um)
        {
            if (numberOfXPixels <= 0)
            {
                throw new ArgumentOutOfRangeException("numberOfXPixels");
            }
            if (numberOfYPixels <= 0)
            {
                throw new ArgumentOutOfRangeException("numberOfYPixels");
            }
            if (pixelWidth_um <= 0)
            {
                throw new ArgumentOutOfRangeException("pixelWidth_um");
            }
            if (pixelHeight_um <= 0)
            {
                throw new ArgumentOutOfRangeException("pixelHeight_um");
            }
            this.NumberOfXPixels = numberOfXPixels;
            this.NumberOfYPixels = numberOfYPixels;
            this.PixelWidth_um = pixelWidth_um;
            this.PixelHeight_um = pixelHeight_um;
        }
    }


    [ExcludeFromCodeCoverage]
    /// <summary>
    /// This class holds information (properties for calculations) about the CCD-Chip being used in the current System
    /// For lauflängencodierte CCD-Chips: Number of Xpixels is the number of >Zeilen<, number of Y pixels is the number of >Spalten<
    /// </summary>
    public class CCDChip_PixelToDistanceConverter : IOpticalRangeToPixelConversion
    {
        /// <summary>
        /// Only the x dimension is used by the conversions; the y count and pixel height from
        /// CCDPixelsInfos are not kept.
        /// </summary>
        private readonly int NumberOfPixels;
        private readonly double OpticalCenterPixel;
        private readonly double PixelWidth_um;

        //Initialisiert den Standardoptionsblock für den aktuellen CCD-Chip
        public CCDChip_PixelToDistanceConverter(CCDPixelsInfos pixelInfos) : this(pixelInfos, pixelInfos.NumberOfXPixels / 2) { }
        /// <summary>
        /// The center may lie anywhere in [0, NumberOfXPixels] inclusive and may be fractional. The
        /// chained constructor uses integer division, so 1025 pixels gives a center of 512.
        /// </summary>
        public CCDChip_PixelToDistanceConverter(CCDPixelsInfos pixelInfos, double PixelNrAtOpticalCenter)
        {
            if (PixelNrAtOpticalCenter < 0 || PixelNrAtOpticalCenter > pixelInfos.NumberOfXPixels)
            {
                throw new ArgumentOutOfRangeException("PixelNrAtOpticalCenter");
            }
            NumberOfPixels = pixelInfos.NumberOfXPixels;
            OpticalCenterPixel = PixelNrAtOpticalCenter;
            PixelWidth_um = pixelInfos.PixelWidth_um;
        }

       /// <summary>
       /// Yields indices 0 to NumberOfPixels − 1, one per pixel column.
       /// </summary>
       IEnumerable<int> IOpticalRangeToPixelConversion.Pixels { get => Enumerable.Range(0, NumberOfPixels); }

        double IOpticalRangeToPixelConversion.OpticalPosition_umToPixel(double aPosition_um)
        {
            // Example: with a width of 13.5 µm and a center of 512, a position of 135 µm is 10
            // pixels, so the result is 522. There is no range check, so the result can lie off the
            // chip.
            double opticalValue_pixel = aPosition_um / PixelWidth_um;
            return OpticalCenterPixel + opticalValue_pixel;
        }

        double IOpticalRangeToPixelConversion.PixelToOpticalPosition_um(double aPixel)
        {
            // The upper bound is inclusive, so NumberOfPixels, one past the last index, is still
            // accepted.
            if(aPixel<0 || aPixel> NumberOfPixels)
            {
                throw new ArgumentOutOfRangeException();
            }
            // Example: pixel 0 with center 512 and width 13.5 µm gives −6912 µm; pixels left of
            // the center give negative positions.
            return (aPixel - OpticalCenterPixel) * PixelWidth_um;
        }

        double IOpticalRangeToPixelConversion.OpticalWidth_umToPixels(double aWidth_um)
        {
            // A width has no center offset, unlike a position.
            return aWidth_um / PixelWidth_um;
        }
    }
}
