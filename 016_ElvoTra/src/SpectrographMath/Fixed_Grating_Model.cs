/*
 * Positions a fixed-grating spectrograph, where a single polynomial maps the pixel index to
 * wavelength and the center wavelength cannot move. Setting a position or a new center wavelength
 * throws. Queries that take a position first check that it matches the current one, then evaluate
 * the polynomial or its inverse. Static helpers fit that polynomial from pairs of wavelength and
 * pixel.
 */
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using ElvoTra.SpectrographService.Contracts;
using ElvoTra.SpectrographService.Contracts.Calibration;
using DMath = System.Math;

namespace ElvoTra.SpectrographMath
{
    public class Fixed_Grating_Model : ISpectrographPositioning
    {
        readonly PolynomialFunctionObject Calibration;
        readonly int NumberOfCCDPixels;

        public Fixed_Grating_Model(PolynomialParameter calibrationParameter, int nrOfCCDPixels)
        {
            // The polynomial covers pixels 0 to nrOfCCDPixels - 1.
            Calibration = new PolynomialFunctionObject(calibrationParameter, new Base.DoubleRange(0, nrOfCCDPixels - 1));
            NumberOfCCDPixels = nrOfCCDPixels;
        }

        public static Fixed_Grating_Model FromCurrentCalibrationOrFromDefaults(IDictionary<GratingNr, SpectrographCalibration_Result> currentCalibrations, CalibrationRelevantParameters_FixedGrating CalibrationRelevantParameters)
        {
            try
            {
                // Single throws when the dictionary is empty or holds more than one entry, and the
                // cast throws for any other result type. Either case falls through to the catch,
                // which builds the model from the default parameters.
                var SingleCalibration = currentCalibrations.Single();//fiber oder nicht, es wird für beides dieselbe Kalibration verwendet
                return new Fixed_Grating_Model(new PolynomialParameter(((FixedGratingSpectrograph_CalibrationResult)SingleCalibration.Value).PolynomialParameters),
                                               CalibrationRelevantParameters.NumberOfCameraPixels);
            }
            catch
            {
                return new Fixed_Grating_Model(new PolynomialParameter(CalibrationRelevantParameters.PolynomialParameters), CalibrationRelevantParameters.NumberOfCameraPixels);
            }
        }

        SpectrographPosition ISpectrographPositioning.SetSpectrographPosition(Wavelength aCenterWavelength)
        {
            throw new Exception("Cannot set Position of Fixed Grating Spectrograph");
        }

        Wavelength ISpectrographPositioning.GetCenterWavelength_ForWavelengthAtPixel(Wavelength aWavelength, double aPixel, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            throw new Exception("Cannot change Center Wavelength");
        }

        Wavelength ISpectrographPositioning.GetWavelengthOfPixelForPosition(double aPixel, SpectrographPosition aPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            ThrowIfPositionIsNotCurrentPosition(aPosition);
            return new Wavelength(Calibration.CalculateFunctionValue(aPixel));
        }

        double ISpectrographPositioning.GetPixelOfWavelengthAtCurrentPosition(Wavelength aWavelength, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            // Inverts the polynomial without a position check, since only one position exists.
            return Calibration.CalculateInverseFunctionValue(aWavelength.Value);
        }

        IEnumerable<Wavelength> ISpectrographPositioning.GetPixelWavelengthsAtCurrentPosition(IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            // Evaluates the polynomial at every pixel the converter lists.
            return PixelToDistanceConverter.Pixels.Select(px => new Wavelength(Calibration.CalculateFunctionValue(px)));
        }

        double ISpectrographPositioning.GetPixelOfWavelengthForPosition(Wavelength aWavelength, SpectrographPosition aPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            ThrowIfPositionIsNotCurrentPosition(aPosition);
            return (this as ISpectrographPositioning).GetPixelOfWavelengthAtCurrentPosition(aWavelength, PixelToDistanceConverter);
        }

        IEnumerable<Wavelength> ISpectrographPositioning.GetPixelWavelengthsForPosition(SpectrographPosition aPosition, IOpticalRangeToPixelConversion PixelToDistanceConverter)
        {
            ThrowIfPositionIsNotCurrentPosition(aPosition);
            return (this as ISpectrographPositioning).GetPixelWavelengthsAtCurrentPosition(PixelToDistanceConverter);
        }

        private void ThrowIfPositionIsNotCurrentPosition(SpectrographPosition aPosition)
        {
            // Integer division picks the middle pixel: 1024 or 1025 pixels both give 512. The
            // wavelength is rounded to a whole number. Example: 549.6 becomes 550, so a position
            // of 550 passes and a position of 549.6 throws.
            var CurrentWavelength_nm = DMath.Round(Calibration.CalculateFunctionValue(NumberOfCCDPixels / 2));
            if (aPosition.CenterWavelength.Value != CurrentWavelength_nm)
            {
                throw new Exception("Cannot change Center Wavelength");
            }
        }

        public static PolynomialParameter CalculateCalibrationParameters(int orderOfPolynomial, IEnumerable<WavelengthAtPixel> wavelengthAtPixels)
        {
            var Pixels = wavelengthAtPixels.Select(WLatPX => WLatPX.Pixel).ToArray();
            var Wavelengths = wavelengthAtPixels.Select(WLatPX => WLatPX.Wavelength.Value).ToArray();

            // Caps the degree at one less than the number of points. Example: three points with
            // order 5 give a quadratic fit. The fit uses QR decomposition.
            var polynomialParameter = Fit.Polynomial(Pixels, Wavelengths, DMath.Min(orderOfPolynomial, wavelengthAtPixels.Count() - 1), DirectRegressionMethod.QR);
            return new PolynomialParameter(polynomialParameter);
        }

        static public PolynomialFunctionObject CalculateDefaultCalibration(int orderOfPolynomial, IEnumerable<EmissionLineInfoFixed> emissionLineInfos, int NrOfPixels)
        {
            // Pairs each line's known wavelength with its listed pixel position as fit input.
            var wlAt_px = emissionLineInfos.Select(lineInfo => new WavelengthAtPixel(lineInfo.Wavelength, lineInfo.PixelPosition));
            return new PolynomialFunctionObject(CalculateCalibrationParameters(orderOfPolynomial, wlAt_px), new Base.DoubleRange(0, NrOfPixels - 1));
        }
    }



    /// <summary>
    /// One known wavelength together with the pixel where it appears.
    /// </summary>
    public class WavelengthAtPixel
    {
        public readonly Wavelength Wavelength;
        public readonly double Pixel;

        public WavelengthAtPixel(Wavelength wavelength, double pixel)
        {
            this.Wavelength = wavelength;
            Pixel = pixel;
        }
    }
}
