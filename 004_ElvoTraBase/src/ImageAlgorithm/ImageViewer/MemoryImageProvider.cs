/*
 * Serves view images from one in-memory Mat with its transform. CreateImage warps the part under
 * the requested ROI at display size, synchronously, and returns it as a completed Task. GetExtents
 * gives the world positions of the image corners. Every update raises OnImageChanged.
 * UpdateImageAndKeep makes the provider dispose the Mat on the next update or on Dispose;
 * UpdateImage leaves disposal to the caller.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElvoTra.Base.ImageAlgorithm.ImageStitching;

namespace ElvoTra.Base.ImageAlgorithm.ImageViewer
{
    public class MemoryImageProvider : IImageProvider, IImageProviderWithTrans, IDisposable
    {
        /// <summary>
        /// Applies to the MatAndTrans currently stored.
        /// </summary>
        private bool shouldDisposeImage = false;

        public event Action OnImageChanged;

        public MatAndTrans MatAndTrans { get; private set; }

        public Task<Mat> CreateImage(ROI3PointsAndDisplaySize aROIAndDisplaySize)
        {
            if(MatAndTrans == null)
            {
                // Without an image, callers receive a null Mat.
                return Task.FromResult<Mat>(null);
            }

            var viewImage = MemoryImageTransformer.CreateROIImage(MatAndTrans, aROIAndDisplaySize);

            return Task.FromResult(viewImage);
        }

        public void UpdateImage(MatAndTrans aMatAndTrans)
        {
            updateImage(aMatAndTrans, aDisposeImage: false);
        }

        public void UpdateImageAndKeep(MatAndTrans aMatAndTrans)
        {
            updateImage(aMatAndTrans, aDisposeImage: true);
        }

        private void updateImage(MatAndTrans aMatAndTrans, bool aDisposeImage)
        {
            // The previous image is disposed before the flag is overwritten, because the flag
            // still describes that previous image.
            disposeImageIfWanted();
            shouldDisposeImage = aDisposeImage;
            MatAndTrans = aMatAndTrans;
            OnImageChanged?.Invoke();
        }

        /// <summary>
        /// Maps the four Mat corners (0,0), (w,0), (0,h) and (w,h) from model to world at z = 0. It
        /// returns an empty array when no image is set.
        /// </summary>
        public IEnumerable<RealPositionXY> GetExtents()
        {
            if(MatAndTrans == null)
            {
                return new RealPositionXY[0];
            }

            int width = MatAndTrans.Mat.Width;
            int height = MatAndTrans.Mat.Height;
            var model00 = MatAndTrans.Trans.ModelToWorld(0, 0, 0);
            var modelWidth0 = MatAndTrans.Trans.ModelToWorld(width, 0, 0);
            var model0Height = MatAndTrans.Trans.ModelToWorld(0, height, 0);
            var modelWidthHeight = MatAndTrans.Trans.ModelToWorld(width, height, 0);

            return new[] {
                    new RealPositionXY(model00.X, model00.Y),
                    new RealPositionXY(modelWidth0.X, modelWidth0.Y),
                    new RealPositionXY(model0Height.X, model0Height.Y),
                    new RealPositionXY(modelWidthHeight.X, modelWidthHeight.Y)
                };
        }

        public void Dispose()
        {
            disposeImageIfWanted();
        }

        /// <summary>
        /// Clears MatAndTrans only for an owned image. An image passed through UpdateImage stays
        /// set after Dispose.
        /// </summary>
        private void disposeImageIfWanted()
        {
            if (shouldDisposeImage)
            {
                if (MatAndTrans != null)
                {
                    MatAndTrans.Mat.Dispose();
                }
                MatAndTrans = null;
            }
        }

        public ElvoTraViewPort3D GetTrans()
        {
            if (MatAndTrans == null)
            {
                return null;
            }
            
            return MatAndTrans.Trans;
        }
    }
}
