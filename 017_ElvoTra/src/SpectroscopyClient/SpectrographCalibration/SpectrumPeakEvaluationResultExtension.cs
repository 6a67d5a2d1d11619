/*
 * Converts a spectrum peak evaluation result into a DetectedPeakInfo. The two variants differ only
 * in the peak position they use: the center of mass or the sub-pixel local maximum. Width, area
 * and the spectrum maximum are passed the same way in both.
 */
using ElvoTra.SpectrographService.Contracts.Calibration;
using ElvoTra.SpectrumEvaluation;

namespace ElvoTra.SpectroscopyClient.SpectrographCalibration
{
    public static class SpectrumPeakEvaluationResultExtension
    {
        public static DetectedPeakInfo ToDetectedPeakInfo_UsingCenterOfMass(this SpectrumPeakEvaluationResult aResult)
        {
            return new DetectedPeakInfo(
                aResult.CenterOfMass,
                (double)aResult.SubPixelPeakWidth,
                aResult.PeakArea,
                aResult.MaxValueOfSpectrum.Value);
        }

        public static DetectedPeakInfo ToDetectedPeakInfo_UsingLocalMaximum(this SpectrumPeakEvaluationResult aResult)
        {
            return new DetectedPeakInfo(
                aResult.SubPixelPeakPosition,
                (double)aResult.SubPixelPeakWidth,
                aResult.PeakArea,
                aResult.MaxValueOfSpectrum.Value);
        }
    }
}
