/*
 * Blends colour tiles into one 8-bit three-channel canvas by a weighted running average. The
 * canvas starts white and a 16-bit weight image starts at zero. Each AddImage asks
 * WeightMaskCalculator for the tile's weights, folds every tile pixel with non-zero weight into
 * the canvas, and adds that weight to the pixel's running total. GetStitchingImageReference hands
 * the canvas to the caller, after which this object accepts no more tiles.
 */
using System;
using System.Threading.Tasks;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.ImageStitching
{
    public class WeightedStitchingImage : IDisposable
    {
        /// <summary>
        /// Not readonly because GetStitchingImageReference clears it; null means the canvas has
        /// been handed off.
        /// </summary>
        Mat image;
        private readonly MatIndexer<Vec3b> imageIndexer;
        private readonly Mat imageWeight;
        private readonly MatIndexer<ushort> imageWeightIndexer;
        private readonly WeightMaskCalculator weightMaskCalculator;
        private readonly ImageSizePixel stitchingImageSize;
        
        public WeightedStitchingImage(ImageSizePixel aStitchingImageSize, ImageSizePixel aSingleImageSize)
        {
            stitchingImageSize = aStitchingImageSize;
            var size = new Size(stitchingImageSize.Width, stitchingImageSize.Height);
            image = new Mat(size, MatType.CV_8UC3, Scalar.All(255));
            imageIndexer = new Mat<Vec3b>(image).GetIndexer();
            imageWeight = new Mat(size, MatType.CV_16UC1, Scalar.All(0));            
            imageWeightIndexer = new Mat<ushort>(imageWeight).GetIndexer();
            weightMaskCalculator = new WeightMaskCalculator(stitchingImageSize, aSingleImageSize);
        }

        public void AddImage(Mat image, PixelIndex pixelIndex)
        {
            using (var imageWeight2D = weightMaskCalculator.CalcWeightMask(pixelIndex))
            {
                addPartImage(image, imageWeight2D, pixelIndex);
            }
        }

        /// <summary>
        /// Returns the canvas without handing it off, so it is still disposed along with this
        /// object.
        /// </summary>
        public Mat GetImage()
        {
            if (image == null)
                throw new Exception("image is null!");

            return image;
        }

        public Mat GetStitchingImageReference()
        {
            var refImage = image;
            // Clearing the field transfers ownership: Dispose skips a null image, and later
            // AddImage calls throw.
            image = null;

            if (refImage == null)
                throw new Exception("image is null!");

            return refImage;
        }

        private void addPartImage(Mat aPartImage, Mat aImageWeight, PixelIndex aLeftTopPixelPosition)
        {
            if (image == null)
                throw new Exception("image is null!");

            var singleImageIndexer = new Mat<Vec3b>(aPartImage).GetIndexer();
            var singleImageWeightIndexer = new Mat<ushort>(aImageWeight).GetIndexer();

            // Each task handles one tile row, which maps to its own canvas row, so no two tasks
            // write the same pixel. Tile pixels past the right or bottom edge of the canvas are
            // skipped.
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

                            // Running average: a canvas value of 100 at total weight 3 plus a tile
                            // value of 200 at weight 1 gives (300 + 200) / 4 = 125. At total
                            // weight 0 the tile value replaces the white start.
                            resizedImage.Item0 = (byte) Math.Round(((resizedImage.Item0*stitchingImage) + (singleImage[0]*weight))/(double) (stitchingImage + weight));
                            resizedImage.Item1 = (byte) Math.Round(((resizedImage.Item1*stitchingImage) + (singleImage[1]*weight))/(double) (stitchingImage + weight));
                            resizedImage.Item2 = (byte) Math.Round(((resizedImage.Item2*stitchingImage) + (singleImage[2]*weight))/(double) (stitchingImage + weight));

                            imageWeightIndexer[yTogether, xTogether] += weight;
                            imageIndexer[yTogether, xTogether] = resizedImage;
                        }
                    }
            });
        }

        public void Dispose()
        {
            image?.Dispose();
            imageWeight.Dispose();
            weightMaskCalculator.Dispose();
        }
    }
}
