using System;
using System.Windows.Media;

namespace ElvoTra.Base
{
    public static class ColorHelper
    {
        /// <summary>
        /// Reads names and "#AARRGGBB"/"#RRGGBB" texts; null, blank or unreadable text gives null.
        /// </summary>
        public static Color? FromStringOrNull(string aColorStringOrNull)
        {
            if (string.IsNullOrWhiteSpace(aColorStringOrNull))
                return null;
            try
            {
                return (Color)ColorConverter.ConvertFromString(aColorStringOrNull.Trim());
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static SolidColorBrush BrushFromStringOrNull(string aColorStringOrNull)
        {
            var color = FromStringOrNull(aColorStringOrNull);
            return color == null ? null : new SolidColorBrush(color.Value);
        }

        /// <summary>
        /// aAlpha from 0 (transparent) to 1 (opaque).
        /// </summary>
        public static Color ColorWithAlpha(this Color aColor, double aAlpha)
        {
            return Color.FromArgb(toByte(aAlpha), aColor.R, aColor.G, aColor.B);
        }

        /// <summary>
        /// Approximate visible color of a wavelength in nm (380 to 780); outside that range gray.
        /// </summary>
        public static Color WavelengthToColor(double aWavelengthNM, double aAlpha = 1.0)
        {
            double r = 0, g = 0, b = 0;
            var w = aWavelengthNM;
            if (w < 380 || w > 780)
                return ColorWithAlpha(Colors.Gray, aAlpha);
            if (w < 440) { r = (440 - w) / 60; b = 1; }
            else if (w < 490) { g = (w - 440) / 50; b = 1; }
            else if (w < 510) { g = 1; b = (510 - w) / 20; }
            else if (w < 580) { r = (w - 510) / 70; g = 1; }
            else if (w < 645) { r = 1; g = (645 - w) / 65; }
            else r = 1;

            // intensity falls off towards the edges of the visible range
            double factor = w < 420 ? 0.3 + 0.7 * (w - 380) / 40 : w > 700 ? 0.3 + 0.7 * (780 - w) / 80 : 1.0;
            return Color.FromArgb(toByte(aAlpha), toByte(r * factor), toByte(g * factor), toByte(b * factor));
        }

        private static byte toByte(double aValue0To1) => (byte)Math.Round(255 * Math.Max(0, Math.Min(1, aValue0To1)));
    }
}
