/*
 * Turns a BGR image into a binary particle mask by converting to grey and thresholding, with
 * bright or dark particles as foreground. The threshold is either a given value or an Otsu value.
 * Pixels set in an exclusion mask stay out of the result. The fixed path paints them black or
 * white before thresholding, while the Otsu path builds its histogram only from non-excluded
 * pixels and clears excluded ones afterwards. CalculateSettingsForThresholdCalculator runs the
 * Otsu path for both polarities and turns the winner into settings for the fixed path.
 */
using System;
using OpenCvSharp;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.FindParticles.Algorithm
{
    public class ThresholdCalculatorSettings
    {
        /// <summary>
        /// Defaults to a threshold of 127 with bright particles as foreground.
        /// </summary>
        public ThresholdCalculatorSettings(double thresholdValue = 127, bool maskOnBright = true)
        {
            ThresholdValue = thresholdValue;
            MaskOnBright = maskOnBright;
        }

        public double ThresholdValue { get; }
        public bool MaskOnBright { get; }
    }

    public static class ThresholdCalculator
    {
        public static double CreateMaskWithAutoThreshold(RgbImage src, ImageMask exclusionMaskOrNull, ImageMask dst, bool brightParticles)
        {
            if (exclusionMaskOrNull == null)
                return createMaskWithAutoThreshold(src, dst, brightParticles);
            return createMaskWithAutoThresholdUsingMask(src, dst, exclusionMaskOrNull, brightParticles);
        }

        private static double createMaskWithAutoThresholdUsingMask(RgbImage src, ImageMask dst, ImageMask exclusionMask, bool brightParticles)
        {
            Cv2.CvtColor(src.RgbMat, dst.Value, ColorConversionCodes.BGR2GRAY);
            var mask = dst.Value;
            using var notMask = new Mat();
            // notMask is non-zero exactly where the exclusion mask is zero; it limits the
            // histogram and later clears excluded pixels.
            Cv2.BitwiseNot(exclusionMask.Value, notMask); // since Mask from exclusionMask is inverted, I have to reinvert it.. fml
            var threshold = calculateOtsuThreshold(mask, notMask);
            var thresholdType = brightParticles ? ThresholdTypes.Binary : ThresholdTypes.BinaryInv;
            // Thresholds the whole grey image, so the AND afterwards is what forces excluded
            // pixels to 0.
            Cv2.Threshold(mask, mask, threshold, 255, thresholdType);
            Cv2.BitwiseAnd(mask, notMask, mask);
            return threshold;
        }

        private static double createMaskWithAutoThreshold(RgbImage src, ImageMask dsc, bool brightParticles)
        {
            Cv2.CvtColor(src.RgbMat, dsc.Value, ColorConversionCodes.BGR2GRAY);


            ThresholdTypes thresholdType;
            if (brightParticles)
            {
                thresholdType = ThresholdTypes.Binary;
            }
            else
            {
                thresholdType = ThresholdTypes.BinaryInv;
            }

            // With the Otsu flag OpenCV ignores the given 0 and returns the threshold it chose,
            // which becomes this method's result.
            thresholdType |= ThresholdTypes.Otsu;
            return Cv2.Threshold(dsc.Value, dsc.Value, 0, 255, thresholdType);
        }

        public static double calculateOtsuThreshold(Mat src, Mat mask)
        {
            if (src.Type() != MatType.CV_8UC1)
            {
                throw new ArgumentException("src must be of type: CV_8UC1");
            }
            var histMat = new Mat();
            // Counts only pixels where mask is non-zero, one bin per grey level 0-255.
            Cv2.CalcHist(new[] { src }, new[] { 0 }, mask, histMat, 1, new[] { 256 }, new[] { new Rangef(0, 256) });

            var histData = new int[256];
            var total = 0;
            for (var i = 0; i < 256; i++)
            {
                histData[i] = (int)histMat.Get<float>(i);
                total += histData[i];
            }

            var scale = 1.0 / total;
            var sum = 0.0;

            for (var i = 0; i < 256; i++)
            {
                sum += i * (double)histData[i];
            }

            sum *= scale;

            double q1 = 0;
            
            double vet1 = 0;
            
            double max = 0;
            
            double threashold1 = 0;
            
            // Find otsu's threshold
            for (var i = 0; i < 256; i++)
            {
                var p_i = histData[i] * scale;
                // vet1 is the weight of levels 0..i and q1 their mean; multiplying by the old
                // weight turns q1 back into a sum before the new bin is added and the mean
                // recomputed.
                q1 *= vet1;
                vet1 += p_i;

                // Skips levels where either class is empty, or where rounding pushed a weight past
                // 1.
                if (Math.Min(vet1, 1 - vet1) < float.Epsilon || Math.Max(vet1, 1 - vet1) > 1)
                    continue;
                
                q1 = (q1 + i * p_i) / vet1;
                
                // Mean of the upper class, from the overall mean minus the lower class's share.
                var mu2 = (sum - vet1 * q1) / (1 - vet1);
                
                // Between-class variance; strict > keeps the lowest level with the largest value.
                // E.g. half the pixels at 50 and half at 200: level 50 gives weight 0.5, means 50
                // and 200, variance 0.25·150² = 5625, unchanged up to 199, so 50 is returned.
                var sigma = vet1 * (1 - vet1) * (q1 - mu2) * (q1 - mu2);
                
                if (sigma > max)
                {
                    max = sigma;
                    threashold1 = i;
                }
            }

            return threashold1;
        }

        public static ImageMask CreateMask(RgbImage src, ImageMask exclusionMaskOrNull, double thresholdValue, bool brightParticles)
        {
            if (exclusionMaskOrNull != null)
            {
                // With 255 for dark particles or 0 for bright ones, the inverted exclusion mask is
                // returned directly, marking every non-excluded pixel as particle.
                if (thresholdValue == (255) && !brightParticles || thresholdValue == 0 && brightParticles)
                {
                    var maskm8 = new Mat();
                    Cv2.BitwiseNot(exclusionMaskOrNull.Value, maskm8);
                    return new ImageMask(maskm8);
                }

                using Mat img = OverlayImageWithExclusionMask(src, exclusionMaskOrNull, brightParticles);
                // img, the painted copy, is disposed once this mask is built.
                return createMaskFromImage(thresholdValue, brightParticles, new RgbImage(img));
            }

            return createMaskFromImage(thresholdValue, brightParticles, src);
        }

        private static ImageMask createMaskFromImage(double thresholdValue, bool brightParticles, RgbImage src)
        {
            var img = new ImageMask(src);

            Cv2.CvtColor(src.RgbMat, img.Value, ColorConversionCodes.BGR2GRAY);

            ThresholdTypes thresholdType;
            if (brightParticles)
            {
                thresholdType = ThresholdTypes.Binary;
            }
            else
            {
                thresholdType = ThresholdTypes.BinaryInv;
            }

            Cv2.Threshold(img.Value, img.Value, thresholdValue, 255, thresholdType);

            return img;
        }

        /// <summary>
        /// Returns a new BGR Mat, owned by the caller, in which excluded pixels are painted black
        /// for bright particles and white for dark ones, for a mask of 0 and 255.
        /// </summary>
        public static Mat OverlayImageWithExclusionMask(RgbImage src, ImageMask exclusionMask, bool brightParticles)
        {
            var result = new Mat();

            if (brightParticles)
            {
                using (var smask = new Mat())
                {
                    using (var mask = new Mat())
                    {
                        Cv2.BitwiseNot(exclusionMask.Value, mask);

                        Cv2.CvtColor(mask, smask, ColorConversionCodes.GRAY2BGR);
                        Cv2.BitwiseAnd(src.RgbMat, smask, result);
                    }
                }
            }
            else
            {
                using (var smask = new Mat())
                {
                    Cv2.CvtColor(exclusionMask.Value, smask, ColorConversionCodes.GRAY2BGR);
                    Cv2.BitwiseOr(src.RgbMat, smask, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Determines threshold value and maskOnBright from histogram analysis
        /// </summary>
        /// <param name="rgb">image for histogram analysis</param>
        /// <param name="exclusionMaskOrNull">image part which should be ignored for further analysis</param>
        /// <returns>ThresholdCalculatorSettings object containing threshold value and maskOnBright boolean </returns>
        public static ThresholdCalculatorSettings CalculateSettingsForThresholdCalculator(RgbImage rgb, ImageMask exclusionMaskOrNull)
        {
            using var img = new ImageMask(rgb);

            // Both runs write into the same img, so each contour count must be taken before the
            // next run overwrites it.
            var resultGround = CreateMaskWithAutoThreshold(rgb, exclusionMaskOrNull, img, true);
            var groundThreshold = ContourFinder.Calculate(img).Contours.Count;

            var resultSurface = CreateMaskWithAutoThreshold(rgb, exclusionMaskOrNull, img, false);
            var surfaceThreshold = ContourFinder.Calculate(img).Contours.Count;

            // The polarity with more contours wins and a tie picks dark particles; the winner's
            // Otsu value becomes the fixed threshold.
            var useGround = groundThreshold > surfaceThreshold;

            if (useGround)
            {
                return new ThresholdCalculatorSettings(resultGround, useGround);
            }
            else
            {
                return new ThresholdCalculatorSettings(resultSurface, useGround);
            }
        }
    }
}
