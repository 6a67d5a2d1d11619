/*
 * Extension and helper methods that copy equidistant Raman spectra, turn them into captioned
 * spectra or arbitrarily spaced database spectra, and build fixed sample spectra. The wavenumber
 * axis for each conversion comes from GetXDataWavenumbers, which expands the spectrum's linear
 * transformation over NumValues points.
 */
using System.Linq;
using ElvoTra.Base;

namespace ElvoTra.TrueMatch.Contracts
{
    public static class EquidistantHelper
    {
        public static SpectrumWithCaption ToSpectrumWithCaption(this EquidistantRamanSpectrum aData)
        {
            // The Y values are passed as a fresh ToArray copy, so the caller's YData array is not
            // handed on.
            return new SpectrumWithCaption(aData.Caption, aData.YData.ToArray(), GetXDataWavenumbers(aData));
        }

        public static EquidistantRamanSpectrum Clone(this EquidistantRamanSpectrum aData)
        {
            // Only YData is copied; TransWavenumbers and SampleCategories are passed on as the
            // same objects.
            return new EquidistantRamanSpectrum(aData.Identifier, aData.Caption, aData.ExcitationWavelength, aData.YData.ToArray(), aData.TransWavenumbers, aData.SampleCategories);
        }

        public static EquidistantRamanSpectrum Clone(this EquidistantRamanSpectrum aData, float[] aYDataOrNull)
        {
            // A null argument falls back to a copy of the current YData, while a non-null array is
            // passed on without copying.
            return new EquidistantRamanSpectrum(aData.Identifier, aData.Caption, aData.ExcitationWavelength, aYDataOrNull ?? aData.YData.ToArray(), aData.TransWavenumbers, aData.SampleCategories);
        }

        public static EquidistantRamanSpectrum Clone(this EquidistantRamanSpectrum aData, float[] aYData, LinearStepsTransformation aXTrans)
        {
            // Unlike the overload above, aYData gets no null fallback; the excitation wavelength
            // is kept while the axis is replaced.
            return new EquidistantRamanSpectrum(aData.Identifier, aData.Caption, aData.ExcitationWavelength, aYData, aXTrans, aData.SampleCategories);
        }

        /// <summary>
        /// Resamples the spectrum onto a nanometer axis with a cubic spline fitted through its own
        /// points after converting them from wavenumbers to nanometers.
        /// </summary>
        public static ArbitrarySpacedRamanSpectrumDB CreateArbitrarySpacedRamanSpectrum(EquidistantRamanSpectrum aData, double[] aXDataNanometerOrNull = null)
        {
            var numValues = aData.NumValues;
            var nanometerData = new double[numValues];
            var yData = new double[numValues];
            double[] xDataWavenumbers = GetXDataWavenumbers(aData);
            // Each point's wavenumber is converted using the spectrum's excitation wavelength, and
            // YData is read for NumValues entries, so YData must hold at least that many values.
            for (var i = 0; i < numValues; i++)
            {
                nanometerData[i] = WavenumberConverter.WavenumberToNanometer(xDataWavenumbers[i], aData.ExcitationWavelength);
                yData[i] = aData.YData[i];
            }

            // Without a target axis, the spline is evaluated at the spectrum's own nanometer
            // positions, giving one value per original point.
            aXDataNanometerOrNull = aXDataNanometerOrNull ?? nanometerData;
            var CSI = new CubicSplineInterpolationXY(nanometerData, yData);
            // The interpolated doubles are narrowed through SafeDoubleToFloat, and the output has
            // as many values as the target axis.
            var yDtata = aXDataNanometerOrNull.Select(x => CSI.Interpolate(x).SafeDoubleToFloat()).ToArray();
            return new ArbitrarySpacedRamanSpectrumDB(aData.Identifier, aData.Caption, aData.ExcitationWavelength, aXDataNanometerOrNull, yDtata);
        }

        public static double[] GetXDataWavenumbers(EquidistantRamanSpectrum aData)
        {
            return EquidistantDataHelper.GetXDataWavenumbers(aData.TransWavenumbers, aData.NumValues);
        }

        public static EquidistantRamanSpectrum GetDummy()
        {
            // Builds a 33-point spectrum with excitation wavelength 532 and a new identifier from
            // DatabaseIdentifier.CreateNew on each call.
            var trans = new LinearStepsTransformation(1.2, 20);
            return new EquidistantRamanSpectrum(DatabaseIdentifier.CreateNew(), "Test Graph 1 Long Name", 532, new float[]
            {
                1,2,3,2,1,5,6,8,3,1,17,4,13,2,1,6,4,3,1,7,4,8,2,6,3,9,6,2,4,8,6,1,2
            }, trans);
        }

        public static EquidistantRamanSpectrum GetDummy2()
        {
            // Follows the same pattern as GetDummy, with 10 points and a different axis
            // transformation.
            var trans = new LinearStepsTransformation(1.85, 80);
            return new EquidistantRamanSpectrum(DatabaseIdentifier.CreateNew(), "Test Graph 2", 532, new float[]
            {
                2.5f,3,4,2.6f,3.3f,2.8f,2.6f,2.9f,3.5f,3.3f
            }, trans);
        }
    }
}
