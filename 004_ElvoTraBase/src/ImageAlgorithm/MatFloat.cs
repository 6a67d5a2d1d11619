/*
 * Wraps an OpenCV Mat that must be single-channel 32-bit float, either by checking a supplied Mat
 * or by allocating one filled with a given value. The wrapper owns the Mat and disposes it once,
 * and GetIndexer gives typed float access to its pixels.
 */
using System;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm
{
    public class MatFloat : IDisposable
    {
        private bool isDisposed = false;

        /// <summary>
        /// Takes ownership of aMatFloat, which Dispose will dispose; throws on null or on any type
        /// other than CV_32FC1.
        /// </summary>
        public MatFloat(Mat aMatFloat)
        {
            Mat = aMatFloat ?? throw new ArgumentNullException(nameof(aMatFloat));

            if (Mat.Type() != MatType.CV_32FC1)
            {
                throw new ArgumentException("Expecting MatType.CV_32FC1, got " + Mat.Type().ToString());
            }
        }

        public MatFloat(Size aSize, Scalar aInitialColor)
        {
            Mat = new Mat(aSize, MatType.CV_32FC1, aInitialColor);
        }

        public Mat Mat { get; }

        public void Dispose()
        {
            // Any Dispose call after the first one does nothing.
            if (isDisposed)
            {
                return;
            }

            Mat.Dispose();
            isDisposed = true;
        }

        public MatIndexer<float> GetIndexer()
        {
            Mat<float> m = new Mat<float>(Mat);
            return m.GetIndexer();
        }
    }
}
