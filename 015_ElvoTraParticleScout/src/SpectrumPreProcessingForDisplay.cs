/*
 * Applies the shared display options to spectra before they are drawn. It optionally replaces the
 * spectrum with one built from a rolling-circle calculation, and it optionally gives a fixed
 * x-axis range. The options live in one static instance, and listeners subscribe to OnChanged to
 * redraw when that instance is replaced.
 */
using System;
using ElvoTra.Base;
using ElvoTra.TrueMatch.Contracts;

namespace ElvoTra.ParticleScout
{
    internal static class SpectrumPreProcessingForDisplay
    {
        public static event Action OnChanged;

        private static DisplayOptionsVM displayOptions = new DisplayOptionsVM();

        public static DisplayOptionsVM DisplayOptions
        {
            get { return displayOptions; }
            set
            {
                // OnChanged fires on every assignment, even when the same instance is set again.
                // Edits made inside the current options object do not raise it.
                displayOptions = value;

                OnChanged?.Invoke();
            }
        }

        public static EquidistantRamanSpectrum Convert(EquidistantRamanSpectrum aSpectrum)
        {
            // With background subtraction off, the input spectrum is returned unchanged, so
            // callers must not assume they got a copy.
            if (!DisplayOptions.UseSubBG.Value)
                return aSpectrum;

            // The shape size is passed together with the wavenumber step, so the radius is
            // measured on the wavenumber axis and not in data points.
            int radius = DisplayOptions.ShapeSize.Value;

            float[] bg = RollingCircleSubtraction.CalculateByWavenumberRadius(
                aSpectrum.YData, radius, aSpectrum.TransWavenumbers.StepX, true);

            // Returns a new spectrum built from the original and the computed array. The input
            // spectrum is left unchanged.
            return EquidistantHelper.Clone(aSpectrum, bg);
        }

        public static DoubleRange GetDisplayRange()
        {
            // Null means no fixed range, so callers leave the axis to scale itself.
            if (!DisplayOptions.UseXAxis.Value)
                return null;

            return new DoubleRange(DisplayOptions.XRange.ValueMin.Value, DisplayOptions.XRange.ValueMax.Value);
        }
    }
}
