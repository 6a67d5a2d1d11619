/*
 * Groups calibration peaks by the wavelength of their emission line and, for each peak, converts
 * the gap between the found and the expected pixel into micrometres. It throws
 * ImplausibleCalibrationDataException when two neighbouring peaks of one wavelength, in grouping
 * order, differ by more than 200 µm.
 */
using System;
using System.Linq;

namespace ElvoTra.SpectrographMath
{
    public static class CheckDataForCalibrationExtension
    {
        public static void ThrowWhenFoundPeakPositionDeviationsDifferTooMuch(this DataForCalibration dataForCalibration, CCDPixelsInfos ccdPixelInfos)
        {
            var peakInfos_ByWavelength = dataForCalibration.PeakInfos.GroupBy(x => x.EmissionLine.Wavelength.Value);
            foreach (var group in peakInfos_ByWavelength)
            {
                double wavelength_nm = group.Key;
                var peakDeviations = group.Select(x => getDeviation(x, ccdPixelInfos)).ToList();
                // Compares each deviation with the one before it, so a group with a single peak
                // gives no differences and never throws. Example: deviations 10 µm and 250 µm give
                // a difference of 240 µm, which is over 200, so the method throws.
                var deviationDifferences = Enumerable.Range(1, peakDeviations.Count - 1).Select(idx => Math.Abs(peakDeviations[idx].foundPositionDiff_um - peakDeviations[idx - 1].foundPositionDiff_um)).ToList();
                var maximumDeviationDifference = deviationDifferences.Any(diff => diff > 200); //200um are about 5pixels!
                
                if (maximumDeviationDifference)
                {
                    throw new ImplausibleCalibrationDataException(wavelength_nm, group);
                }
            }
        }

        private static PeakPositionDeviation getDeviation(this PeakInfoFromCalibSpectrumBase peakInfo, CCDPixelsInfos ccdPixelsInfo)
        {
            // Example: found at pixel 105, expected at 100, pixel width 20 µm gives (105 - 100) *
            // 20 = 100 µm.
            var foundPositionDiff_um = (peakInfo.FoundPeakInfo.FoundAtPixel - peakInfo.ExpectedPeakPosition) * ccdPixelsInfo.PixelWidth_um;
            return new PeakPositionDeviation(peakInfo.ExpectedPeakPosition, foundPositionDiff_um);
        }

        private record PeakPositionDeviation(double expectedPeakPosition, double foundPositionDiff_um);
    }
}
