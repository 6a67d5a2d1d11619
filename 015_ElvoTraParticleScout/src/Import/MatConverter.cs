/*
 * Brings an OpenCV Mat to 8-bit three-channel form. Such a Mat is returned unchanged. An 8-bit
 * grey Mat is expanded to RGB in a new Mat and the source is disposed. Any other type raises
 * MatConverterException.
 */
using OpenCvSharp;
using System;

namespace ElvoTra.ParticleScout.Import
{
    public class MatConverter
    {
        public static Mat ConvertToRgb(Mat src)
        {
            if (src.Type() == MatType.CV_8UC3)
                return src;

            Mat dest = new Mat();

            if (src.Type() == MatType.CV_8UC1)
            {
                Cv2.CvtColor(src, dest, ColorConversionCodes.GRAY2RGB);
            }
            else
                throw new MatConverterException("Can not convert from type " + src.Type() + " to RGB");
            src.Dispose();

            return dest;
        }

        public class MatConverterException : Exception
        {
            public MatConverterException(string message) : base(message)
            {
            }
        }
    }
}
