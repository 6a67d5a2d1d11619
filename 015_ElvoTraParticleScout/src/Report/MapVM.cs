/*
 * View model for a rendered map: background and mask bitmaps, their opacities, the map width in
 * pixels and microns, an optional background color, a legend and scale bar settings. The bitmap,
 * opacity, width and background setters call PropChanged with the property name only when the
 * value differs; the legend and scale bar properties are plain auto-properties. DummyMapVM fills
 * it with fixed sample values.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElvoTra.Base;

namespace ElvoTra.ParticleScout.Report
{
    class MapVM : VMBase
    {
        BitmapSource image = null;
        public BitmapSource Image 
        {
            get { return image; }
            set
            {
                // Bitmaps are compared by reference, so assigning a new bitmap with identical
                // pixels still calls PropChanged.
                if (image != value)
                {
                    image = value;
                    PropChanged(nameof(Image));
                }
            }
        }

        BitmapSource mask = null;
        public BitmapSource Mask
        {
            get {  return mask; }
            set
            {
                if(mask != value)
                {
                    mask = value;
                    PropChanged(nameof(Mask));
                }
            }
        }

        double imageOpacity = 1.0;
        public double ImageOpacity 
        {
            get => imageOpacity;
            set
            {
                if(imageOpacity != value)
                {
                    imageOpacity = value;
                    PropChanged(nameof(ImageOpacity));
                }
            }
        }

        double maskOpacity = 1.0;
        public double MaskOpacity
        {
            get => maskOpacity;
            set
            {
                if (maskOpacity != value)
                {
                    maskOpacity = value;
                    PropChanged(nameof(MaskOpacity));
                }
            }
        }

        double widthInPixels = 0;
        public double WidthInPixels
        {
            get => widthInPixels;
            set
            {
                if (widthInPixels != value)
                {
                    widthInPixels = value;
                    PropChanged(nameof(WidthInPixels));
                }
            }
        }

        double widthInMicrons = 0;
        public double WidthInMicrons
        {
            get => widthInMicrons;
            set
            {
                if (widthInMicrons != value)
                {
                    widthInMicrons = value;
                    PropChanged(nameof(WidthInMicrons));
                }
            }
        }

        /// <summary>
        /// Nullable so that a map can have no background color; the != check treats both null to
        /// color and color to null as changes.
        /// </summary>
        Color? background = null;
        public Color? Background
        {
            get => background;
            set
            {
                if (background != value)
                {
                    background = value;
                    PropChanged(nameof(Background));
                }
            }
        }

        public LegendVM LegendVM { get; set; }

        public bool ShowScaleBar { get; set; }
        /// <summary>
        /// The scale bar colors and alignments have internal setters; Map.createVM sets them after
        /// building the object.
        /// </summary>
        public Color? ScaleBarBackground { get; internal set; }
        public Color? ScaleBarForeground { get; internal set; }
        public VerticalAlignment ScaleBarVerticalAlignment { get; internal set; }
        public HorizontalAlignment ScaleBarHorizontalAlignment { get; internal set; }
    }

    class DummyMapVM : MapVM
    {
        /// <summary>
        /// Two blank 600 x 400 Bgr24 bitmaps, both opacities at 0, a width of 600 pixels and 600
        /// microns, and the two-entry sample legend.
        /// </summary>
        public DummyMapVM()
        {
            WidthInPixels = 600;
            Image = new WriteableBitmap(600, 400, 96, 96, System.Windows.Media.PixelFormats.Bgr24, BitmapPalettes.BlackAndWhite);
            Mask = new WriteableBitmap(600, 400, 96, 96, System.Windows.Media.PixelFormats.Bgr24, BitmapPalettes.BlackAndWhite);
            Background = null;
            ImageOpacity = 0;
            MaskOpacity = 0;
            WidthInMicrons = 600;
            LegendVM = new DummyLegendVM();
        }
    }
}
