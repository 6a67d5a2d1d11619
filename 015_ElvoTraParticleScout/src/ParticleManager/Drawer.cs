/*
 * Draws a spectrum as a small line plot into a new 4-channel 8-bit OpenCV image. The input is
 * first resampled to equidistant points and passed through the global display preprocessing. Each
 * pair of neighbouring points is then joined by a line: the horizontal pixel comes from the
 * point's wavenumber and the vertical pixel from its intensity, both mapped by scale into the
 * image minus a padding margin.
 */
using OpenCvSharp;
using System;
using System.Linq;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout.ParticleManager
{
    /// <summary>
    /// Drawer for the spectrum image thumbnail.
    /// </summary>
    public static class Drawer
    {
        public static Mat CreateSpectrumImage(int aWidth, int aHeight, ArbitrarySpacedRamanSpectrumDB aSpectrum)
        {
            var spectrum = ArbitrarySpacedHelper.CreateEquidistantRamanSpectrum(aSpectrum);

            // Apply global preprocessing for display
            spectrum = SpectrumPreProcessingForDisplay.Convert(spectrum);

            int size = spectrum.YData.Length;
            // Min and Max throw on an empty sequence, so a spectrum with no points fails here;
            // with one point the loop below draws nothing.
            float minIntensity = spectrum.YData.Min();
            float maxIntensity = spectrum.YData.Max();


            var mat = new Mat(new Size(aWidth, aHeight), MatType.CV_8UC4, new Scalar(0));

            // Integer division: a 200x100 image gets 2 pixels of side padding and 2 pixels top and
            // bottom.
            int paddingSide = aWidth / 100;
            int paddingTopBottom = aHeight / 50;

            var start = spectrum.TransWavenumbers.StartX;
            var end = spectrum.LastXWavenumbers;
            var delta = spectrum.TransWavenumbers.StepX;

            // Use the display range if available, otherwise full data range
            var displayRange = SpectrumPreProcessingForDisplay.GetDisplayRange();
            if (displayRange != null)
            {
                start = displayRange.Min;
                end = displayRange.Max;
            }

            // For each wavenumber pair, calc pixel coordinates and draw line.
            for (int i = 0; i < size - 1; i++)
            {
                var x1Value = spectrum.YData[i];
                var x2Value = spectrum.YData[i + 1];

                var x1Scaled = scale(x1Value, minIntensity, maxIntensity, paddingTopBottom, aHeight - paddingTopBottom);
                var x2Scaled = scale(x2Value, minIntensity, maxIntensity, paddingTopBottom, aHeight - paddingTopBottom);

                // Wavenumbers are rebuilt from the data's own start and step, not from start,
                // which may have been replaced by the display range; points outside that range map
                // past the padded area.
                var w1 = spectrum.TransWavenumbers.StartX + (delta * i);
                var w2 = w1 + delta;

                var yd1 = scale(w1, start, end, paddingSide, aWidth - paddingSide);
                var yd2 = scale(w2, start, end, paddingSide, aWidth - paddingSide);

                // Intensity is subtracted from aHeight so larger values sit higher: with height
                // 100, an intensity three quarters of the way from min to max scales to 74 and is
                // drawn at row 26.
                mat.Line(
                    new Point(yd1, aHeight - x1Scaled),
                    new Point(yd2, aHeight - x2Scaled),
                    new Scalar(255, 0, 0, 255), // color and alpha
                    1,
                    LineTypes.Link4,
                    0);

            }

            return mat;
        }


        private static double scale(double value,
            double minIn, double maxIn,
            double minOut, double maxOut)
        {
            // Returns 0 for an empty input range, such as a flat spectrum, instead of dividing by
            // zero; otherwise the mapping is linear, e.g. scale(5, 0, 10, 2, 98) gives 5/10*96+2 =
            // 50.
            var range = maxIn - minIn;
            if (Math.Abs(range) < 1e-20)
            {
                return 0;
            }

            return (value - minIn) / range * (maxOut - minOut) + minOut;
        }
    }
}
