/*
 * Cuts a square preview image around one particle contour and gives the crop its own micron
 * coordinates. The contour's bounding rectangle is squared about its centre and padded by a
 * quarter on each side. It is then shifted back inside the image and clipped to it, and only then
 * cut out and downscaled if it exceeds the pixel budget. The preview's origin, physical size and
 * rotation come from the source image, so the crop sits at the real position it was taken from.
 */
using OpenCvSharp;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.FindParticles.Algorithm
{
    public static class ParticleHelper
    {
        /// <summary>
        /// Pixel-count budget passed to ImageResizer.CalculateResizedImageSize; a crop whose
        /// returned size equals its own is copied unscaled.
        /// </summary>
        static readonly int maxImageSizeInPixel = 22500; //150x150
        
        public static RgbImageWithCoordinates CreatePreviewImageFromContourPoints(Point[] contourPoints, RgbImageWithCoordinates ImageWithCoordinates)
        {
            var rgb = ImageWithCoordinates.RgbMat;

            var roi = Cv2.BoundingRect(contourPoints);

            // Order matters: squaring and padding may push the rectangle past the edges, shifting
            // repairs that while the size still fits, and intersecting clips the rest, so a square
            // larger than the image ends up non-square.
            roi = makeSquare(roi);
            roi = extendRoiWithBorder(roi);
            roi = moveBoundingRectInsideImageRect(roi, new Rect(0, 0, rgb.Width, rgb.Height));
            roi = adaptRoiToMaxSize(roi, rgb.Size());

            var resizedRgb = getRoiImage(roi, rgb, contourPoints);

            var originRoi = ImageWithCoordinates.GetTransformation().ToReal(new ImagePixel(roi.Left, roi.Top));
            // Uses the crop size before resizing, so the preview keeps the crop's physical extent;
            // e.g. a 1000 px, 2000 µm wide image gives 2 µm per pixel, so a 90 px crop is 180 µm.
            var previewImageWidthInMicrons = ImageWithCoordinates.ImageCoordinates.WidthInMicrons / rgb.Width * roi.Width;
            var previewImageHeightInMicrons = ImageWithCoordinates.ImageCoordinates.HeightInMicrons / rgb.Height * roi.Height;
            var previewCoordinates = new ImageCoordinates(previewImageWidthInMicrons, previewImageHeightInMicrons, originRoi, ImageWithCoordinates.ImageCoordinates.RotationInRad);
            return new RgbImageWithCoordinates(resizedRgb, previewCoordinates);
        }
        
        private static Mat getRoiImage(Rect roi, Mat originalImage, Point[] contourPoints)
        {
            // This Mat shares pixels with the source, so the unscaled branch clones it to keep the
            // preview independent.
            var subMat = new Mat(originalImage, roi);
            var oldImageSize = new OpenCvSharp.Size(roi.Width, roi.Height);
            var resizedSize = ImageViewer.Helper.ImageResizer.CalculateResizedImageSize(oldImageSize, maxImageSizeInPixel);

            Mat resizedImage;

            if (oldImageSize != resizedSize)
                resizedImage = ImageViewer.Helper.ImageResizer.Resize(subMat, resizedSize);
            else
                resizedImage = subMat.Clone();

            //I don't add the contour here, since this results in unnaturally bright/dark colors, which is terrible to look at 
            return resizedImage;
        }

        private static Rect adaptRoiToMaxSize(Rect roi, OpenCvSharp.Size maxSize)
        {
            //Adapt the ROI such that it stays within the image 
            var imageRoi = new Rect(0, 0, maxSize.Width, maxSize.Height);
            return roi.Intersect(imageRoi);
        }
        private static Rect extendRoiWithBorder(Rect boundingRect) //adds a border 
        {
            // Integer division: a 40x40 rect gets a 10 px border and becomes 60x60 moved 10 px up
            // and left; sides under 4 px get none.
            var widthBorder = boundingRect.Width / 4;
            var heightBorder = boundingRect.Height / 4;
            return new Rect(boundingRect.X - widthBorder, boundingRect.Y - heightBorder, boundingRect.Width + widthBorder * 2, boundingRect.Height + heightBorder * 2);
        }

        private static Rect makeSquare(Rect boundingRect) //Must be square
        {
            // Grows the short side to the long one and shifts back by half the difference; e.g.
            // 40x20 at (10,10) becomes 40x40 at (10,0), and an odd difference puts the extra pixel
            // bottom or right.
            if (boundingRect.Width > boundingRect.Height)
                return new Rect(boundingRect.X, boundingRect.Y - (boundingRect.Width - boundingRect.Height) / 2, boundingRect.Width, boundingRect.Width);
            if (boundingRect.Height > boundingRect.Width)
                return new Rect(boundingRect.X - (boundingRect.Height - boundingRect.Width) / 2, boundingRect.Y, boundingRect.Height, boundingRect.Height);
            return boundingRect;
        }

        private static Rect moveBoundingRectInsideImageRect(Rect boundingRect, Rect imageRect)
        {
            // Moves only, never resizes; if a side is longer than the image the left or top clamp
            // wins and the overhang is left for adaptRoiToMaxSize.
            if (boundingRect.X < imageRect.X)
                boundingRect.X = imageRect.X;
            else if (boundingRect.X + boundingRect.Width > imageRect.X + imageRect.Width)
                boundingRect.X = imageRect.X + imageRect.Width - boundingRect.Width;
            if (boundingRect.Y < imageRect.Y)
                boundingRect.Y = imageRect.Y;
            else if (boundingRect.Y + boundingRect.Height > imageRect.Y + imageRect.Height)
                boundingRect.Y = imageRect.Y + imageRect.Height - boundingRect.Height;
            return boundingRect;
        }
    }
}
