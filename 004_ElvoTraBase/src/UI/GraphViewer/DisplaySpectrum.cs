/*
 * Holds one spectrum to plot together with its drawing style, and notifies listeners through two
 * events when the data or the style changes. Spectrum raises OnSpectrumChanged on every
 * assignment, while each style property raises OnLineSettingsChanged only when the new value
 * differs from the stored one. Clone gives a new instance that shares the same spectrum object and
 * dash array.
 */
using System;
using System.Windows.Media;


namespace ElvoTra.Base.UI.GraphViewer
{
    public class DisplaySpectrum
    {
        private int pointSize = 5;
        public SpectrumWithCaption Spectrum
        {
            get
            {
                return spectrum;
            }
            set
            {
                spectrum = value;
                // There is no equality check here, so assigning the same spectrum again still
                // makes listeners redraw.
                OnSpectrumChanged?.Invoke(this);
            }
        }
        private SpectrumWithCaption spectrum;


        public int PointSize
        {
            get
            {
                return pointSize;
            }

            set
            {
                if (pointSize != value)
                {
                    pointSize = value;
                    OnLineSettingsChanged?.Invoke(this);
                }
            }
        }
        public Color? LineColor
        {
            get
            {
                return lineColor;
            }
            set
            {
                if (lineColor != value)
                {
                    lineColor = value;
                    OnLineSettingsChanged?.Invoke(this);
                }
            }
        }
        public Color? FillColor
        {
            get
            {
                return fillColor;
            }
            set
            {
                if (fillColor != value)
                {
                    fillColor = value;
                    OnLineSettingsChanged?.Invoke(this);
                }
            }
        }
        private int strokeThickness = 1;
        public int StrokeThickness
        {
            get
            {
                return strokeThickness;
            }

            set
            {
                if (strokeThickness != value)
                {
                    strokeThickness = value;
                    OnLineSettingsChanged?.Invoke(this);
                }
            }
        }

        public double[] StrokeDashArray
        {
            get
            {
                return strokeDashArray;
            }
            set
            {
                // Arrays compare by reference, so editing elements of the current array in place
                // raises no event; a new array has to be assigned to trigger a redraw.
                if (strokeDashArray != value)
                {
                    strokeDashArray = value;
                    OnLineSettingsChanged?.Invoke(this);
                }
            }
        }


        public event Action<DisplaySpectrum> OnLineSettingsChanged;

        public event Action<DisplaySpectrum> OnSpectrumChanged;

        /// <summary>
        /// This is a plain field with no notification, so changing it after display raises neither
        /// event.
        /// </summary>
        public DisplaySpectrumKind DisplayKind;

        private Color? lineColor;
        private Color? fillColor;
        private double[] strokeDashArray;

        /// <summary>
        /// Copies the spectrum, both colors, the dash array and the display kind, while PointSize
        /// and StrokeThickness start at their defaults of 5 and 1. Event subscribers are not
        /// carried over, so the setters in the initializer notify nobody.
        /// </summary>
        public DisplaySpectrum Clone()
        {
            return new DisplaySpectrum
            {
                Spectrum = Spectrum,
                LineColor = LineColor,
                FillColor = FillColor,
                StrokeDashArray = StrokeDashArray,
                DisplayKind = DisplayKind,
            };
        }
    }
}
