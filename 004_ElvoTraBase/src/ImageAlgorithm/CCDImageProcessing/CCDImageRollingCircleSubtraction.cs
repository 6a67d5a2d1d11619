/*
 * Removes a slowly varying background from a float image by a rolling-circle estimate applied in
 * two separable passes. The pixels are copied into one row-major float array, and each column of
 * it is replaced by itself minus its estimated background. Each row of that already
 * column-corrected array is then treated the same way, so the row pass works on the column pass's
 * output. The result is written into a new image of the same size, and the input image is only
 * read.
 */
using OpenCvSharp;
using System;
using System.Threading;

namespace ElvoTra.Base.ImageAlgorithm.CCDImageProcessing
{
    public static class CCDImageRollingCircleSubtraction
    {
        public static MatFloat SubtractBackgroundWithRollingCircle(MatFloat aCCDImage, RollingCircleSettings aRollingCircleSettings, CancellationToken ct)
        {

            int width = aCCDImage.Mat.Width;
            int height = aCCDImage.Mat.Height;
            // The circle profile depends only on the settings, so it is built once and reused for
            // every line of both passes.
            var circlearray = createCircleFilter(aRollingCircleSettings.Radius, aRollingCircleSettings.RadiusStretchingFactor);

            float[] imagearray = CopyMatIntoArray(aCCDImage, width, height);

            ApplyColumnWiseRollingCircle(circlearray, aCCDImage.Mat.Size(), aRollingCircleSettings.Radius, imagearray, ct);
            ApplyRowWiseRollingCircle(circlearray, aCCDImage.Mat.Size(), aRollingCircleSettings.Radius, imagearray, ct);

            MatFloat bgCorrectedMat = new MatFloat(aCCDImage.Mat.Size(), new Scalar(0));
            var bgindexer = bgCorrectedMat.GetIndexer();

            for (int i = 0; i < width; i++) {
                for (int j = 0; j < height; j++) {
                    bgindexer[j, i] = imagearray[i + j * width];
                }
            }

            return bgCorrectedMat;
        }

        /// <summary>
        /// Builds a table of 2r+1 offsets that is 0 at the centre and falls to -factor*r at both
        /// ends; for example, radius 15 and factor 100 give 0 at c=0 and -1500 at c=±15.
        /// </summary>
        private static float[] createCircleFilter(int aRadius, float aRadiusStretchingFactor)
        {
            var r2 = aRadius * aRadius;

            var circleArray = new float[aRadius * 2 + 1];

            for (int i = -aRadius; i <= aRadius; i++) {
                circleArray[i + aRadius] = (float)(aRadiusStretchingFactor * (Math.Sqrt(r2 - i * i) - aRadius));
            }

            return circleArray;
        }

        public static float[] CopyMatIntoArray(MatFloat aCCDImage, int aImageWidth, int aImageHeight)
        {
            var tempMatIndexer = new Mat<float>(aCCDImage.Mat).GetIndexer();

            var imagearray = new float[aImageWidth * aImageHeight];
            int index = 0;
            for (int y = 0; y < aImageHeight; y++) {
                for (int x = 0; x < aImageWidth; x++) {
                    imagearray[index] = tempMatIndexer[y, x];
                    index++;
                }
            }

            return imagearray;
        }

        public static void ApplyColumnWiseRollingCircle(float[] aCircleFilter, Size aSize, int aRadius, float[] aImageArray, CancellationToken ct)
        {
            var columnImageWidth = aSize.Width;
            var columnImageHeight = aSize.Height;

            //for each column

            var column = new float[columnImageHeight];

            for (var width = 0; width < columnImageWidth; width++)
            {
                // Checked once per column; cancelling throws out of the method with the array only
                // partly corrected.
                ct.ThrowIfCancellationRequested();
                //create a column of the image
                for (int i = 0; i < columnImageHeight; i++)
                {
                    column[i] = aImageArray[i * columnImageWidth + width];
                }

                // The background is computed from the unmodified column before anything is written
                // back, so reusing one buffer for every column never mixes old and new values.
                var bg = GetBackgroundFromLine(aCircleFilter, columnImageHeight, aRadius, column);

                for (int y = 0; y < columnImageHeight; y++)
                {
                    aImageArray[y * columnImageWidth + width] = column[y] - bg[y];
                }
            }
        }

        public static void ApplyRowWiseRollingCircle(float[] aCircleFilter, Size aSize, int aRadius, float[] aImageArray, CancellationToken ct)
        {
            var rowImageWidth = aSize.Width;
            var rowImageHeight = aSize.Height;

            //for each row

            var row = new float[rowImageWidth];

            for (int height = 0; height < rowImageHeight; height++)
            {
                ct.ThrowIfCancellationRequested();
                //create a row of the image
                for (int j = 0; j < rowImageWidth; j++)
                {
                    row[j] = aImageArray[height * rowImageWidth + j];
                }

                var bg = GetBackgroundFromLine(aCircleFilter, rowImageWidth, aRadius, row);

                for (int x = 0; x < rowImageWidth; x++)
                {
                    aImageArray[height * rowImageWidth + x] = row[x] - bg[x];
                }
            }
        }

        /// <summary>
        /// For each position x, takes the lowest value of smoothed[x+c] - circle[c] over c = -r..r,
        /// where smoothed is a 1-2-1 weighted average. Because circle[c] is negative away from the
        /// centre, distant samples are raised, so only a much lower neighbour pulls the background
        /// under the local value.
        /// </summary>
        public static float[] GetBackgroundFromLine(float[] aCircleArray, int aLineSize, int aRadius, float[] aLineArray)
        {
            var background = new float[aLineSize];
            for (int x = 0; x < aLineSize; x++)
            {
                var firstTime = true;
                float minVal = 0;
                for (int c = -aRadius; c <= aRadius; c++)
                {
                    var index = x + c;

                    // The first and last samples have no neighbour on one side for smoothing, so
                    // they never enter any window; on a line shorter than 3 no index qualifies and
                    // the background stays 0.
                    if (index >= 1 && index < aLineSize - 1)
                    {
                        var tmpVal = (float)((2.0 * aLineArray[index] + aLineArray[index + 1] + aLineArray[index - 1]) / 4.0) - aCircleArray[c + aRadius];
                        if (firstTime || minVal > tmpVal)
                        {
                            minVal = tmpVal;
                            firstTime = false;
                        }
                    }
                }
                background[x] = minVal;
            }
            return background;
        }
    }
}
