/*
 * Assembles a reduced-size preview mosaic. The constructor fixes one scale factor from the full
 * mosaic size and a pixel budget. Each AddImage call shrinks a tile and its top-left position by
 * that factor and pastes the tile into a white three-channel canvas, so later tiles overwrite
 * overlapping areas of earlier ones. GetPreviewImage hands out a copy of the canvas.
 */
using System;
using OpenCvSharp;
using ElvoTra.Base.ImageAlgorithm.MatHelper;

namespace ElvoTra.Base.ImageAlgorithm.PreviewStitching
{
    public class PreviewStitcher : IDisposable
    {
        private readonly double sizeReductionFactor;
        private readonly Mat previewImage;

        public PreviewStitcher(ImageSizePixel aOriginalImageSize, int aMaxNumberOfPixel)
        {
            // Example: a 4000x3000 mosaic with a budget of 3,000,000 pixels gives a factor of 0.5
            // and a 2000x1500 canvas. A mosaic already below the budget gets a factor above 1 and
            // is enlarged.
            sizeReductionFactor = Math.Sqrt(aMaxNumberOfPixel / (double)(aOriginalImageSize.Width * aOriginalImageSize.Height));
            var width = aOriginalImageSize.Width * sizeReductionFactor;
            var height = aOriginalImageSize.Height * sizeReductionFactor;

            previewImage = new Mat(new Size(width, height), MatType.CV_8UC3, Scalar.All(255));
        }

        public void AddImage(RgbImage aImage, PixelIndex aLeftTopPositionOnIndex)
        {
            var newSize = new Size(
                aImage.Image.Width * sizeReductionFactor,
                aImage.Image.Height * sizeReductionFactor);

            // Positions are truncated after scaling, so with a factor of 0.5 an offset of 1001
            // lands at 500.
            var newPosition = new PixelIndex((int)(aLeftTopPositionOnIndex.X * sizeReductionFactor),
                (int)(aLeftTopPositionOnIndex.Y * sizeReductionFactor));

            using (var downScaledImage = aImage.Image.Resize(newSize, 0, 0,InterpolationFlags.Linear))
            {
                MatCopy.CopyToImageOnPosition(downScaledImage, previewImage, newPosition);
            }
        }

        public void AddImage(RgbImage aImage, PixelIndex aLeftTopPositionOnIndex, MatMask aMask)
        {
            var newSize = new Size(
                aImage.Image.Width * sizeReductionFactor,
                aImage.Image.Height * sizeReductionFactor);
            
            var newPosition = new PixelIndex((int)(aLeftTopPositionOnIndex.X * sizeReductionFactor),
                (int)(aLeftTopPositionOnIndex.Y * sizeReductionFactor));
            
            using (var downScaledImage = aImage.Image.Resize(newSize, 0, 0,InterpolationFlags.Linear))
            {
                using (var downScaledMask = aMask.Mat.Resize(newSize, 0,0, InterpolationFlags.Linear))
                {
                    // For an 8-bit mask, inversion turns fully set pixels into 0 and every other
                    // value into a nonzero one. Any pixel not fully inside the resized mask,
                    // including edge pixels softened by the linear resize, is therefore painted
                    // white before pasting.
                    Cv2.BitwiseNot(downScaledMask, downScaledMask);
                    downScaledImage.SetTo(new Scalar(255, 255, 255), downScaledMask);

                    MatCopy.CopyToImageOnPosition(downScaledImage, previewImage, newPosition);
                }
            }
        }

        public RgbImage GetPreviewImage()
        {
            // Cloning lets the caller dispose the returned image without affecting the canvas, and
            // the clone passes RgbImage's CV_8UC3 check.
            return new RgbImage(previewImage.Clone());
        }

        public void Dispose()
        {
            previewImage.Dispose();
        }
    }
}
