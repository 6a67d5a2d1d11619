/*
 * Owns one single-channel 8-bit OpenCV Mat used as a mask. The Mat-taking constructor rejects any
 * other type, while the size-based constructors allocate a new Mat themselves. Clear, Invert and
 * Dispose all act in place on that same Mat, and Clone wraps an independent copy.
 */
using OpenCvSharp;
using System;

namespace ElvoTra.ParticleScout.Data
{
    public class ImageMask : IDisposable
    {
        public Mat Value { get; }


        public ImageMask(Mat aMask)
        {
            if (aMask == null)
            {
                throw new ArgumentNullException(nameof(aMask));
            }

            if (aMask.Type() != MatType.CV_8UC1)
            {
                throw new ArgumentException(
                    $"Invalid image type of Mask: {aMask.GetType()}, expected Type: {MatType.CV_8UC1}");
            }

            Value = aMask;
        }

        public ImageMask(RgbImage aImageRgb)
            : this(aImageRgb.RgbMat.Size())
        {
        }

        public ImageMask(Size size)
        {
            // OpenCV leaves a newly allocated Mat's pixels uninitialized, so call Clear or use
            // CreateEmptyMask when an all-zero mask is needed.
            Value = new Mat(size, MatType.CV_8UC1);
        }

        public void Clear()
        {
            Value.SetTo(Scalar.All(0));
        }

        public void Invert()
        {
            // Pixels above 127 become 0 and all others become 255, so a 0/255 mask swaps its two
            // values.
            Cv2.Threshold(Value, Value, 127, 255, ThresholdTypes.BinaryInv);
        }

        public ImageMask Clone()
        {
            return new ImageMask(Value.Clone());
        }

        public void Dispose()
        {
            Value.Dispose();
        }

        public static ImageMask CreateEmptyMask(Size aSize)
        {
            return new ImageMask(new Mat(aSize, MatType.CV_8UC1, Scalar.All(0)));
        }
    }
}
