/*
 * Wraps CCD data as a single-channel 32-bit float OpenCV matrix. Only the last entry of Data is
 * used, with SizeY rows and SizeX columns, so data of size 1024 by 127 gives 127 rows of 1024
 * values.
 */
using System.Linq;
using OpenCvSharp;
using ElvoTra.Base.ImageAlgorithm;

namespace ElvoTra.SpectroscopyClient.CCDCameraImage
{
    internal class ToMatConverter
    {
        public static MatFloat ToMatFloat(SpectralDataAndSize aCCDData)
        {
            return ToMatFloat(
                new Size(aCCDData.SizeX, aCCDData.SizeY), 
                aCCDData.Data.Last().SpectralDataPoints.Select(x=>(float)x).ToArray());
        }

        public static MatFloat ToMatFloat(Size aSize, float[] aArray)
        {
            return new MatFloat(Mat.FromPixelData(new[] { aSize.Height, aSize.Width }, MatType.CV_32FC1, aArray));
        }
    }
}
