/*
 * Flattens an OpenCV image into a row-major array with one element per pixel, so pixel (x, y)
 * lands at index y * width + x. The colour version packs three 8-bit channels into one int, while
 * the float version requires a single-channel float Mat and rejects NaN.
 */
using System;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm
{
    public static class MatToLinearArrayConverter
    {
        /// <summary>
        /// Expects three 8-bit channels; Item0 goes to bits 16 to 23 and Item2 to the low byte, so
        /// a pixel (10, 20, 30) becomes 655360 + 5120 + 30 = 660510, and the top byte stays zero.
        /// </summary>
        public static int[] MatBitmapToLinearIntegerArray(this Mat aBitmap)
        {
            var indexer = new Mat<Vec3b>(aBitmap).GetIndexer();
            int xSize = aBitmap.Width;
            int ySize = aBitmap.Height;

            int[] result = new int[xSize * ySize];

            for (int y = 0; y < ySize; y++)
            {
                for (int x = 0; x < xSize; x++)
                {
                    Vec3b thisPixel = indexer[y, x];

                    int val = 0;
                    val = ((val << 8) | thisPixel.Item0);
                    val = ((val << 8) | thisPixel.Item1);
                    val = ((val << 8) | thisPixel.Item2);

                    // For example, with a width of 4, the pixel at x 1 and y 2 is stored at index
                    // 9.
                    result[y * xSize + x] = val;
                }
            }

            return result;
        }

        public static float[] MatFloatToLinearFloatArray(Mat aMatFloat)
        {
            if (aMatFloat.Type() != MatType.CV_32FC1)
            {
                throw new ArgumentException("Type of Image must be Float!");
            }

            var indexer = new Mat<float>(aMatFloat).GetIndexer();
            int xSize = aMatFloat.Width;
            int ySize = aMatFloat.Height;

            float[] result = new float[xSize * ySize];

            for (int y = 0; y < ySize; y++)
            {
                for (int x = 0; x < xSize; x++)
                {
                    float thisPixel = indexer[y, x];
                    // Throws on the first NaN found, so no partly filled array is ever returned.
                    if (float.IsNaN(thisPixel))
                    {
                        throw new ArgumentException("NaN is not allowed");
                    }

                    result[y * xSize + x] = thisPixel;
                }
            }

            return result;
        }
    }
}
