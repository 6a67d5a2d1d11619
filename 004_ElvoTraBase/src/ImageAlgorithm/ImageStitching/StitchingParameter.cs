/*
 * Holds the settings of one stitching job as a value type: sizes, grid counts, rotation, positions
 * and the stitching table. StitchingImagesToFile turns part of it into the XML settings file.
 */
using System;

namespace ElvoTra.Base.ImageAlgorithm.ImageStitching
{
    public struct StitchingParameter
    {
        public int OverlapInPixel { get; set; }
        public ImageSizePixelAndMicronsVM StitchingImageSize { get; set; }

        public ImageSizePixelAndMicronsVM SingleImageSize { get; set; }

        /// <summary>
        /// Derived rather than stored: a 4 by 3 grid gives 12.
        /// </summary>
        public int NumberOfImages { get { return NumberImagesX * NumberImagesY; } }
        public int NumberImagesX { get; set; }
        public int NumberImagesY { get; set; }

        public double RotationInRad { get; set; }
        public RealPositionXYZ GlobalCenter { get; set; }
        public RealPositionXY TopLeft { get; set; }

        public StitchingTable StitchingTable { get; set; }

        public bool MoveBackIfCancel { get; set; }

        /// <summary>
        /// Lists only the stitched size, the grid counts, the top-left position and the rotation,
        /// with the rotation shown to three decimals.
        /// </summary>
        public override String ToString()
        {
            return "Stitching Image Size: " + StitchingImageSize + "\n" +
                   "Number Images X: " + NumberImagesX + " Y: " + NumberImagesY + "\n" +
                   "TopLeft: " + TopLeft + ", Rotation: " + String.Format("{0:F3} [rad]", RotationInRad);
        }
    }
}
