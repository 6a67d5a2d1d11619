/*
 * Measures, for calibration spectra that have an evaluated peak, how far the found emission-line
 * peak sits from the pixel where the spectrograph's set center wavelength falls, then fits a
 * straight line to those pixel errors against line wavelength. Per-spectrum values and the fitted
 * line are kept as read-only lists in input order. All work happens in the constructor, which
 * cannot complete when no spectrum has a peak, because Min, Max and First need at least one
 * element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using MathNet.Numerics.LinearRegression;
using ElvoTra.SpectrographMath;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;

namespace ElvoTra.SpectroscopyClient.GratingAdjustment
{
    internal class ActonOnAxisCheckResult
    {
        public readonly int OffsetValue;
        public readonly int GAdjustValue;

        public readonly IReadOnlyList<double> Wavelengths;
        public readonly IReadOnlyList<double> FoundPeakPositions;
        public readonly IReadOnlyList<double> PeakPositionErrors;

        public readonly IReadOnlyList<double> RegressionLine;
        public readonly double RegressionLineFirstValue;
        public readonly double RegressionLineLastValue;
        public readonly double RegressionLineLastMinusFirst;
        public readonly double RegressionLineAverage;

        public ActonOnAxisCheckResult(IEnumerable<CalibrationSpectrumActon> spectra, int aActonOffsetValue, int aActonGAdjustValue)
        {
            OffsetValue = aActonOffsetValue;
            GAdjustValue = aActonGAdjustValue;

            var spectraCenterWavelengths = new List<double>();
            var peakPositions = new List<double>();
            var centerWavelengthPixelErrors = new List<double>();
            spectra.Where(spectrum => spectrum.EmissionLineInfo.EvaluatedPeakOrNull != null).ToList().ForEach(spectrum =>
            {
                // Maps wavelength to pixel index by linear interpolation over the spectrum's
                // wavelength axis, using indices 0..n-1 as the y values, so a wavelength between
                // two pixels gets a fractional position.
                var pixelCenterWavelengthInterp = Interpolate.Linear(spectrum.CCDSpectrum.Wavelengths, Enumerable.Range(0, spectrum.CCDSpectrum.Wavelengths.Count())
                    .Select(x => (double) x));

                var centerWavelength = (double) spectrum.SpectrographPosition.CenterWavelength.Value;
                var calcPixelCenterWavelength = pixelCenterWavelengthInterp.Interpolate(centerWavelength);

                var theoryWavelength = spectrum.EmissionLineInfo.LineInfo.Wavelength.Value;
                var foundPixel = spectrum.EmissionLineInfo.EvaluatedPeakOrNull.FoundAtPixel;

                spectraCenterWavelengths.Add(theoryWavelength);
                peakPositions.Add(foundPixel);
                // Positive when the peak lies at a higher pixel than the center wavelength; e.g. a
                // center interpolated to 511.5 and a peak found at 514 give 2.5.
                centerWavelengthPixelErrors.Add(foundPixel - calcPixelCenterWavelength);
            });

            Wavelengths = spectraCenterWavelengths.AsReadOnly();
            FoundPeakPositions = peakPositions.AsReadOnly();
            PeakPositionErrors = centerWavelengthPixelErrors.AsReadOnly();

            // Degree-1 least-squares fit of pixel error against the line's theoretical wavelength,
            // not against the center wavelength.
            var poly = MathNet.Numerics.Polynomial.Fit(spectraCenterWavelengths.ToArray(), centerWavelengthPixelErrors.ToArray(), 1, DirectRegressionMethod.QR);
            var linearRegression = new PolynomialFunctionObject(new PolynomialParameter(poly.Coefficients),
                new ElvoTra.Base.DoubleRange(spectraCenterWavelengths.Min(), spectraCenterWavelengths.Max()));

            // First and Last follow input order, not the smallest and largest wavelength.
            RegressionLine = Wavelengths.Select(d => linearRegression.CalculateFunctionValue(d)).ToList().AsReadOnly();
            RegressionLineFirstValue = RegressionLine.First();
            RegressionLineLastValue = RegressionLine.Last();
            RegressionLineLastMinusFirst = RegressionLineLastValue - RegressionLineFirstValue;
            // Mean of the two endpoints only; on a straight line this equals its value halfway
            // between the first and last wavelength, e.g. 1.0 and 3.0 give 2.0, with
            // LastMinusFirst 2.0.
            RegressionLineAverage = (RegressionLineFirstValue + RegressionLineLastValue) / 2.0;
        }
    }
}
