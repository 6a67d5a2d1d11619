/*
 * Wraps image dimensions in view-model objects and pairs a loaded OpenCV image with its
 * coordinates and an optional mask. The pixel and micron sizes are kept side by side, so the pixel
 * pitch and memory estimates can be derived from them.
 */
namespace ElvoTra.Base.ImageAlgorithm.ImageStitching
{
    public class ImageSizePixelAndMicronsVM : VMBase
    {
        public ImageSizePixelAndMicronsVM(ImageSizePixel aSizeInPixel, ImageSizeMicrons aSizeInMicrons)
        {
            this.SizeInPixel = aSizeInPixel;
            this.ImageSizeInMicrons = aSizeInMicrons;
            this.SizeInMicrons = new ImageSizeMicronsVM(aSizeInMicrons.Width, aSizeInMicrons.Height);
            // Pixel pitch is taken from the widths alone, so the height ratio is never checked.
            // Example: 2000 microns over 1000 pixels gives 2.0 microns per pixel.
            this.PixelSizeInMicrons = aSizeInMicrons.Width / aSizeInPixel.Width;
        }

        public readonly ImageSizePixel SizeInPixel;

        public readonly ImageSizeMicrons ImageSizeInMicrons;

        public ImageSizeMicronsVM SizeInMicrons { get; }

        public double PixelSizeInMicrons { get; }

        public double SizeInMB
        {
            // Assumes 3 bytes per pixel. The double cast keeps the product out of integer
            // arithmetic. Example: 4000 x 3000 x 3 = 36,000,000 bytes, divided by 1,048,576, is
            // about 34.33 MB.
            get { return this.SizeInPixel.Height * (double)this.SizeInPixel.Width * 3 / (1024 * 1024); }
        }

        public string SizeWithUnitString
        {
            // Same 3-bytes-per-pixel estimate, multiplied as long so large images do not overflow
            // int before being formatted with a unit.
            get { return StringHelper.NumberOfBytesToStringWithUnit(this.SizeInPixel.Height * (long)this.SizeInPixel.Width * 3); }
        }

        public override string ToString()
        {
            return $"Pixel: {this.SizeInPixel}, Real: {this.SizeInMicrons}";
        }
    }

    public class ImageSizeMicronsVM : VMBase
    {
        public ImageSizeMicronsVM(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }

        public double Width { get; }
        public double Height { get; }

        public override string ToString()
        {
            return $"{this.Width.ToString("F2")} x {this.Height.ToString("F2")}";
        }
    }

    public class LoadedImageWithCoordinates
    {
        /// <summary>
        /// Holds the references it is given. The mask may be null, as its name states.
        /// </summary>
        public LoadedImageWithCoordinates(OpenCvSharp.Mat aImage, LoadedImageCoordinates aImageCoordinates, OpenCvSharp.Mat aMaskOrNull)
        {
            this.Image = aImage;
            this.MaskOrNull = aMaskOrNull;
            this.Coordinates = aImageCoordinates;
        }

        public OpenCvSharp.Mat Image { get; }

        public OpenCvSharp.Mat MaskOrNull { get; }

        public LoadedImageCoordinates Coordinates { get; }
    }
}
