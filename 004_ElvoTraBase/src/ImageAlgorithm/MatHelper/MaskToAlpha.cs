/*
 * Builds a four-channel BGRA image filled with one flat color, taking the alpha channel from the
 * given mask, so the mask values become per-pixel opacity.
 */
using OpenCvSharp;

namespace ElvoTra.Base.ImageAlgorithm.MatHelper
{
    public static class MaskToAlpha
    {
        public static Mat ConvertMaskAsAlphaToRgba(Mat mask, Scalar color)
        {
            using var resultWithoutAlpha = new Mat(mask.Size(), MatType.CV_8UC3, color);
            // Merge needs the mask to match the image size and 8-bit depth. The mask becomes the
            // fourth channel and stays owned by the caller, which is why only the three extracted
            // channels are disposed below.
            var bgrxChannels = new Mat[] { resultWithoutAlpha.ExtractChannel(0), resultWithoutAlpha.ExtractChannel(1), resultWithoutAlpha.ExtractChannel(2), mask };
            var result = new Mat();
            Cv2.Merge(bgrxChannels, result);
            for (int i = 0; i < 3; i++)
            {
                bgrxChannels[i].Dispose();
            }
            return result;
        }
    }
}
