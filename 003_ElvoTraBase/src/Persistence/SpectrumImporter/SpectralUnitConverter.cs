/*
 * Converts x values to nanometers. Nanometer input is returned as the same array. Wavenumbers go
 * through WavenumberConverter with the excitation wavelength, and microns are multiplied by 1000
 * (0.5 becomes 500). Any other unit is copied unchanged into a new array.
 */
using System.Linq;

namespace ElvoTra.Base.Persistence.SpectrumImporter
{
    public static class SpectralUnitConverter
    {
        public static double[] ConvertToNM(double[] aData, SpectralUnit aUnit, double aExcitationWavelength)
        {
            if (aUnit == SpectralUnit.NM)
                return aData;

            var xdata = aData.Select(x =>
            {
                double nanometer;
                if (aUnit == SpectralUnit.Wavenumber)
                {
                    nanometer = WavenumberConverter.WavenumberToNanometer(x, aExcitationWavelength);
                }
                else if (aUnit == SpectralUnit.Microns)
                {
                    nanometer = x * 1000;
                }
                else
                {
                    nanometer = x;//Unknown unit, convert to nm without change
                }
                return nanometer;
            }).ToArray();

            return xdata;

        }


    }
}
