/*
 * Computes the per-pixel blending weight of one tile in a stitched image. The constructor builds
 * four 16-bit ramps of tile size, each falling to 1 at one edge. CalcWeightMask finds which edges
 * of a tile lie inside the stitched image and returns the pixel-wise minimum of those edges'
 * ramps. Weight therefore fades toward every seam but stays high along the stitched image's outer
 * border. The caller owns each returned Mat and must dispose it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.ImageStitching
{
    class WeightMaskCalculator : IDisposable
    {
        struct ImageOverlap
        {
            public bool Top;
            public bool Right;
            public bool Bottom;
            public bool Left;
        }

        /// <summary>
        /// Position of each of the four ramps in singleMaskList and indexerList.
        /// </summary>
        private const int BottomMaskIndex = 0;
        private const int LeftMaskIndex = 1;
        private const int TopMaskIndex = 2;
        private const int RightMaskIndex = 3;

        private readonly ImageSizePixel singleImageSize;
        private readonly ImageSizePixel stitchingImageSize;
        private readonly List<Mat> singleMaskList = new List<Mat>();
        private List<MatIndexer<ushort>> indexerList = new List<MatIndexer<ushort>>(); 

        public WeightMaskCalculator(ImageSizePixel aStitchingImageSize, ImageSizePixel aSingleImageSize)
        {
            singleImageSize = aSingleImageSize;
            stitchingImageSize = aStitchingImageSize;
            initializeWeightMatrix(singleImageSize);
        }

        /// <summary>
        /// An edge counts as overlapping when the tile does not reach the stitched image's border
        /// on that side; for example, a tile at X = 0 has Left false.
        /// </summary>
        public Mat CalcWeightMask(PixelIndex pixelIndex)
        {
            return calculateWeightMatrix(new ImageOverlap
            {
                Bottom = pixelIndex.Y + singleImageSize.Height < stitchingImageSize.Height,
                Top = pixelIndex.Y > 0,
                Left = pixelIndex.X > 0,
                Right = (pixelIndex.X + singleImageSize.Width) < stitchingImageSize.Width
            });
        }        

        private void initializeWeightMatrix(ImageSizePixel aImageSize)
        {
            var size = new Size(aImageSize.Width, aImageSize.Height);
            singleMaskList.Add(new Mat(size, MatType.CV_16UC1));
            singleMaskList.Add(new Mat(size, MatType.CV_16UC1));
            singleMaskList.Add(new Mat(size, MatType.CV_16UC1));
            singleMaskList.Add(new Mat(size, MatType.CV_16UC1));
            
            indexerList = singleMaskList.Select(x => new Mat<ushort>(x).GetIndexer()).ToList();

            for (int yIndex = 0; yIndex < aImageSize.Height; yIndex++)
            {
                for (int xIndex = 0; xIndex < aImageSize.Width; xIndex++)
                {
                    // Each ramp runs from 1 at the edge it fades toward up to the full size at the
                    // opposite edge; for a height of 4, the bottom ramp down a column is 4, 3, 2,
                    // 1.
                    indexerList[BottomMaskIndex][yIndex, xIndex] = (ushort) (aImageSize.Height - yIndex);
                    indexerList[LeftMaskIndex][yIndex, xIndex] = (ushort) (xIndex + 1);
                    indexerList[TopMaskIndex][yIndex, xIndex] = (ushort) (yIndex + 1);
                    indexerList[RightMaskIndex][yIndex, xIndex] = (ushort) (aImageSize.Width - xIndex);
                }
            }
        }

        private Mat calculateWeightMatrix(ImageOverlap aOverlap)
        {
            var matList = new List<Mat>();

            if (aOverlap.Bottom)
                matList.Add(singleMaskList[BottomMaskIndex]);
            if (aOverlap.Left)
                matList.Add(singleMaskList[LeftMaskIndex]);
            if (aOverlap.Top)
                matList.Add(singleMaskList[TopMaskIndex]);
            if (aOverlap.Right)
                matList.Add(singleMaskList[RightMaskIndex]);

            // A tile with no inner edge gets a copy of the bottom ramp, whose weights are still
            // never zero.
            if (matList.Count == 0)
                return singleMaskList[0].Clone();

            // Cloning keeps the in-place Min from overwriting the cached ramp. For width 4, the
            // left and right ramps 1,2,3,4 and 4,3,2,1 combine to 1,2,2,1.
            var minMat = matList[0].Clone();
            for (int i = 1; i < matList.Count; i++)
            {
                Cv2.Min(minMat, matList[i], minMat);
            }
            
            return minMat;
        }

        public void Dispose()
        {
            singleMaskList.ForEach(x => x.Dispose());
        }
    }
}
