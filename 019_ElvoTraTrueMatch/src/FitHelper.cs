/*
 * Scales one spectrum's intensities so they match a reference spectrum over the range the two
 * share, for example to show a search spectrum at the height of a database hit.
 */
using System.Linq;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.TrueMatch
{
    public static class FitHelper
    {
        public static EquidistantRamanSpectrum FitFirstSpectrumToSecond(EquidistantRamanSpectrum aSpectrumToFit, EquidistantRamanSpectrum aReferenceSpectrum)
        {
            float[] newData = null;
            // The reference goes first, so ReferenceData holds the reference values and Data[0]
            // holds the spectrum being fitted, both on the common overlap grid.
            var resultingData = Overlap.CalculateOverlapOrNull(aReferenceSpectrum, aSpectrumToFit);
            if (resultingData is not null)
            {
                var correctionFactor = Base.SimpleFactorCorrection.GetCorrectionFactor(resultingData.ReferenceData, resultingData.Data[0]);
                // A factor of zero or less skips scaling, so newData stays null when passed to
                // Clone; the same happens when there is no overlap.
                if (correctionFactor > 0)
                {
                    newData = ((DatabaseSpectrum)aSpectrumToFit).YData.ToArray();

                    for (int i = 0; i < ((DatabaseSpectrum)aSpectrumToFit).NumValues; i++)
                    {
                        // Example: with a factor of 2, a Y value of 3 becomes 6.
                        newData[i] *= (float)correctionFactor;
                    }
                }
            }

            return EquidistantHelper.Clone(aSpectrumToFit, newData);
        }
    }
}
