/*
 * Turns a WPF color or a System.Drawing color into a SolidColorBrush for one-way bindings, and the
 * markup-extension base lets XAML use it inline as a converter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ElvoTra.Base
{
    [ValueConversion(typeof(object), typeof(Brush))]
    public class ColorToBrushConverter : ElvoTraConverterMarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null input gives a null brush rather than an error, while any type other than the
            // two color types throws ArgumentException.
            if (value == null)
            {
                return default(Brush);
            }

            if (value is System.Windows.Media.Color mediaColor)
            {
                return new SolidColorBrush(mediaColor);
            }

            if (value is System.Drawing.Color drawingColor)
            {
                return new SolidColorBrush(toMediaColor(drawingColor));
            }
            throw new ArgumentException($"{nameof(ColorToBrushConverter)} does not support type: {value.GetType()}");
        }

        /// <summary>
        /// Always throws, so the converter works only in bindings that never write back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the four 8-bit channels unchanged, so alpha is kept; for example, ARGB (128, 255,
        /// 0, 0) becomes a half-transparent red.
        /// </summary>
        public static System.Windows.Media.Color toMediaColor(System.Drawing.Color drawingColor)
        {
            System.Windows.Media.Color mediaColor = new System.Windows.Media.Color()
            {
                A = drawingColor.A,
                R = drawingColor.R,
                G = drawingColor.G,
                B = drawingColor.B,
            };
            return mediaColor;
        }
    }
}
