/*
 * Performs the same weighted running-average stitching as WeightedStitchingImage, but for
 * single-channel 32-bit float tiles and without rounding. The canvas is filled with 255 and the
 * weight image with zero, so a pixel no tile reaches keeps 255. Each AddImage uses
 * WeightMaskCalculator's weights for the tile's position. GetStitchingImageReference passes
 * ownership of the canvas to the caller.
 */
using System;
using System.Threading.Tasks;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.ImageStitching
{
    public class WeightedStitchingImage32F : IDisposable
    {
        /// <summary>
        /// Set to null once GetStitchingImageReference hands the canvas off; Dispose then skips it
        /// and AddImage throws.
        /// </summary>
        Mat image;
        private readonly MatIndexer<float> imageIndexer;
        private readonly Mat imageWeight;
        private readonly MatIndexer<ushort> imageWeightIndexer;
        private readonly WeightMaskCalculator weightMaskCalculator;

        public WeightedStitchingImage32F(ImageSizePixel aStitchingImageSize, ImageSizePixel aSingleImageSize)
        {
            var stitchingImageSize = aStitchingImageSize;
            var size = new Size(stitchingImageSize.Width, stitchingImageSize.Height);
            image = new Mat(size, MatType.CV_32FC1, Scalar.All(255));
            imageIndexer = new Mat<float>(image).GetIndexer();
            imageWeight = new Mat(size, MatType.CV_16UC1, Scalar.All(0));
            imageWeightIndexer = new Mat<ushort>(imageWeight).GetIndexer();
            weightMaskCalculator = new WeightMaskCalculator(stitchingImageSize, aSingleImageSize);
        }

        public void Dispose()
        {
            image?.Dispose();
            imageWeight.Dispose();
            weightMaskCalculator.Dispose();
        }

        public void AddImage(Mat aImage, PixelIndex aPixelIndex)
        {
            using (var imageWeight2D = weightMaskCalculator.CalcWeightMask(aPixelIndex))
            {
                addPartImage(aImage, imageWeight2D, aPixelIndex);
            }
        }

        /// <summary>
        /// The canvas stays owned by this object and is disposed along with it.
        /// </summary>
        public Mat GetImage()
        {
            if (image == null) throw new Exception("image is null!");
            return image;
        }

        public Mat GetStitchingImageReference()
        {
            var refImage = image;
            image = null;

            if (refImage == null) throw new Exception("image is null!");
            return refImage;
        }

        private void addPartImage(Mat aPartImage, Mat aImageWeight, PixelIndex aLeftTopPixelPosition)
        {
            if (image == null) throw new Exception("image is null!");
            // The tile is read as one float per pixel, matching the canvas; its weight mask has
            // the tile size the calculator was built with.
            var singleImageIndexer = new Mat<float>(aPartImage).GetIndexer();
            var singleImageWeightIndexer = new Mat<ushort>(aImageWeight).GetIndexer();

            // Rows run in parallel, and each tile row lands on its own canvas row; pixels past the
            // canvas edge are skipped.
            Parallel.For(0, aPartImage.Height, ySingleImage =>
            {
                var yTogether = ySingleImage + aLeftTopPixelPosition.Y;
                if (yTogether < image.Height)
                    for (int xSingleImage = 0; xSingleImage < aPartImage.Width; xSingleImage++)
                    {
                        var xTogether = xSingleImage + aLeftTopPixelPosition.X;
                        if (xTogether >= image.Width)
                            break;

                        var weight = singleImageWeightIndexer[ySingleImage, xSingleImage];
                        if (weight != 0)
                        {
                            var resizedImage = imageIndexer[yTogether, xTogether];
                            var singleImage = singleImageIndexer[ySingleImage, xSingleImage];
                            var stitchingImage = imageWeightIndexer[yTogether, xTogether];

                            // A canvas value of 10 at total weight 2 plus a tile value of 40 at
                            // weight 2 gives (20 + 80) / 4 = 25. At total weight 0 the tile value
                            // is taken as is.
                            resizedImage = ((resizedImage*stitchingImage) + (singleImage*weight))/(float) (stitchingImage + weight);

                            imageWeightIndexer[yTogether, xTogether] += weight;
                            imageIndexer[yTogether, xTogether] = resizedImage;
                        }
                    }
            });
        }
    }
}
