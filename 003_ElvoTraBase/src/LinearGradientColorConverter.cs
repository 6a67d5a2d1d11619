/*
 * Maps a number from 0 to 1 to a color between two color strings and returns it as a
 * SolidColorBrush. Convert parses the strings, builds a two-stop horizontal LinearGradientBrush
 * from them and hands its stops to GetRelativeColor, which interpolates each channel linearly
 * between the stops around the offset.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ElvoTra.Base
{
    public class LinearGradientColorConverter : ElvoTraConverterMarkupExtension, IMultiValueConverter
    {
        public static Color GetRelativeColor(GradientStopCollection gsc, double offset)
        {
            // Starts from the lowest and highest stops, then narrows to the closest stop below and
            // the closest stop above the offset. An empty collection makes First throw
            // InvalidOperationException.
            GradientStop before = gsc.Where(w => w.Offset == gsc.Min(m => m.Offset)).First();
            GradientStop after = gsc.Where(w => w.Offset == gsc.Max(m => m.Offset)).First();

            foreach (GradientStop stop in gsc)
            {
                if (stop.Offset < offset && stop.Offset > before.Offset)
                {
                    before = stop;
                }

                if (stop.Offset > offset && stop.Offset < after.Offset)
                {
                    after = stop;
                }
            }

            // Interpolation uses the floating-point Sc channels, not the byte channels: between
            // ScR 0 at offset 0 and ScR 1 at offset 1, offset 0.25 gives ScR 0.25.
            return new Color
            {
                ScA = (float)((offset - before.Offset) * (after.Color.ScA - before.Color.ScA) / (after.Offset - before.Offset) + before.Color.ScA),
                ScR = (float)((offset - before.Offset) * (after.Color.ScR - before.Color.ScR) / (after.Offset - before.Offset) + before.Color.ScR),
                ScG = (float)((offset - before.Offset) * (after.Color.ScG - before.Color.ScG) / (after.Offset - before.Offset) + before.Color.ScG),
                ScB = (float)((offset - before.Offset) * (after.Color.ScB - before.Color.ScB) / (after.Offset - before.Offset) + before.Color.ScB)
            };
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects a double and two color strings, in that order, and clamps the offset to the
            // range 0 to 1, so 1.7 becomes 1 and -0.2 becomes 0.
            double myOffset = (double)values[0];
            myOffset = Math.Max(0, Math.Min(myOffset, 1));

            string startColor = (string)values[1];
            string endColor = (string)values[2];

            Color c1 = (Color)ColorConverter.ConvertFromString(startColor);
            Color c2 = (Color)ColorConverter.ConvertFromString(endColor);

            LinearGradientBrush linearGradient = new LinearGradientBrush(c1, c2, new Point(0, 0), new Point(1, 0));

            return new SolidColorBrush(GetRelativeColor(linearGradient.GradientStops, myOffset));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
