/*
 * Marks the bright pixels of a single-channel float image in a 0/1 byte mask. A first pass over
 * every pixel gives the mean and the mean of squares, and from them a standard deviation. A second
 * pass sets a pixel to 1 when its value exceeds the factor times that deviation. A 3x3 cross
 * erosion followed by a dilation then removes specks too small to survive the erosion.
 */
using System;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.CCDImageProcessing
{
    public static class CCDImageMaskCreator
    {
        public static MatMask CreateMask(MatFloat aImage, double aStandardDeviationFactor = 2.0)
        {
            var width = aImage.Mat.Size().Width;
            var height = aImage.Mat.Size().Height;
            var aImageIndexer = aImage.GetIndexer();
            
            float exValue = 0.0f;
            float exValue2 = 0.0f;

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    exValue += aImageIndexer[j, i];
                    exValue2 += aImageIndexer[j, i] * aImageIndexer[j, i];
                }
            }

            exValue /= width * height;
            exValue2 /= width * height;

            // The squared mean minus the mean of squares is the variance with its sign flipped, so
            // Abs gives the variance itself before the square root.
            var StandardDeviation = (float)Math.Sqrt(Math.Abs(exValue * exValue - exValue2));

            using (var mask = new Mat(aImage.Mat.Size(), MatType.CV_8UC1, new Scalar(0)))
            using (var tempMask = new Mat())
            using (var kernel = Cv2.GetStructuringElement(MorphShapes.Cross, new Size(3, 3)))
            {
                var maskIndexer = new Mat<byte>(mask).GetIndexer();
                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        if (aImageIndexer[j, i] > aStandardDeviationFactor * StandardDeviation)
                        {
                            maskIndexer[j, i] = 1;
                        }
                        else
                        {
                            maskIndexer[j, i] = 0;
                        }
                    }
                }

                Cv2.Erode(mask, tempMask, kernel);

                // The opened mask is returned inside the MatMask, so it is created outside the
                // using block that disposes the intermediate Mats.
                var maskTemp = new Mat();
                Cv2.Dilate(tempMask, maskTemp, kernel);

                return new MatMask(maskTemp);
            }
        }
    }
}
