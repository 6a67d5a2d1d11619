/*
 * An immutable record of one calibration peak: its emission line, the spectrograph position, the
 * detected peak, and the pixel where the peak was expected.
 */
using System;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectrographMath
{
    [Serializable]
    public class PeakInfoFromCalibSpectrumBase
    {
        public readonly EmissionLineInfoBase EmissionLine;
        public readonly SpectrographPosition SpectrographPosition;
        public readonly DetectedPeakInfo FoundPeakInfo;
        /// <summary>
        /// A pixel position, because CheckDataForCalibrationExtension subtracts it from
        /// FoundAtPixel and scales the result by the pixel width.
        /// </summary>
        public readonly double ExpectedPeakPosition;

        public PeakInfoFromCalibSpectrumBase(EmissionLineInfoBase emissionLine, SpectrographPosition spectrographPosition, DetectedPeakInfo foundPeakInfo, double expectedPeakPosition)
        {
            EmissionLine = emissionLine;
            SpectrographPosition = spectrographPosition;
            FoundPeakInfo = foundPeakInfo;
            ExpectedPeakPosition = expectedPeakPosition;
        }
    }
}
