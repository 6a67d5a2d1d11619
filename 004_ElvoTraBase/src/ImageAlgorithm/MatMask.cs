/*
 * Wraps an OpenCV Mat that must be single-channel 8-bit, as a byte mask, either by checking a
 * supplied Mat or by allocating one filled with a given value. The wrapper owns the Mat, disposes
 * it once, and exposes byte access through GetIndexer.
 */
using System;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm
{
    public class MatMask : IDisposable
    {
        private bool isDisposed = false;

        /// <summary>
        /// Takes ownership of aMatMask; throws on null or on any type other than CV_8UC1.
        /// </summary>
        public MatMask(Mat aMatMask)
        {
            Mat = aMatMask ?? throw new ArgumentNullException(nameof(aMatMask));

            if (Mat.Type() != MatType.CV_8UC1)
            {
                throw new ArgumentException("Expecting MatType.CV_8UC1, got " + Mat.Type().ToString());
            }
        }

        public MatMask(Size aSize, Scalar aInitialColor)
        {
            Mat = new Mat(aSize, MatType.CV_8UC1, aInitialColor);
        }

        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            Mat.Dispose();
            isDisposed = true;
        }

        public Mat Mat { get; }

        public MatIndexer<byte> GetIndexer()
        {
            Mat<byte> m = new Mat<byte>(Mat);
            return m.GetIndexer();
        }
    }
}
