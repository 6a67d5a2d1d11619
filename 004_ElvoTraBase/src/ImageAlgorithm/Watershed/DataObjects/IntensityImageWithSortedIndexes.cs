/*
 * Pairs a single-row intensity Mat with the original image size, and optionally with the indexes
 * that sort those intensities. The flat row has lost its width and height, so the stored size is
 * what turns a flat index back into x and y.
 */
using System;
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.Watershed.DataObjects
{ 
    public class IntensityImageWithSortedIndexes : IDisposable
    {
        /// <summary>
        /// The outer wrapper owns both the inner IntensityImage and the index Mat. Dispose releases
        /// both, so objects returned by the getters must not be used afterwards.
        /// </summary>
        private readonly IntensityImage intensityImage;
        private readonly Mat sortedIndexes;

        public IntensityImageWithSortedIndexes(Mat aIntensities, Mat indexesOfSortedIntensities, Size aOriginalSize)
        {
            intensityImage = new IntensityImage(aIntensities, aOriginalSize);
            sortedIndexes = indexesOfSortedIntensities;
        }

        public IntensityImage GetIntensityImage()
        {
            return intensityImage;
        }

        public Mat GetIndexes()
        {
            return sortedIndexes;
        }

        public void Dispose()
        {
            intensityImage.Dispose();
            sortedIndexes.Dispose();
        }
    }

    public class IntensityImage : IDisposable
    {
        private readonly Mat intensities;
        /// <summary>
        /// Width and height come from this stored size rather than from the Mat, because the
        /// intensities have been reshaped into one row.
        /// </summary>
        private Size originalSize;

        public IntensityImage(Mat aIntensities, Size aOriginalSize)
        {
            intensities = aIntensities;
            originalSize = aOriginalSize;
        }

        public Mat GetIntensities()
        {
            return intensities;
        }

        public Size GetOriginalSize()
        {
            return originalSize;
        }

        public int GetWidth()
        {
            return originalSize.Width;
        }

        public int GetHeight()
        {
            return originalSize.Height;
        }

        public void Dispose()
        {
            intensities.Dispose();
        }
    }
}
