/*
 * Maps between source-image pixels and display pixels with 2x3 affine matrices. The region of the
 * source to show is derived from the zoom factor, the zoom center and the aspect ratios. Three
 * corners of that region are matched to the display corners to build the matrix, which then warps
 * images or maps single points and distances. Matrices are composed by lifting them to 3x3
 * homogeneous form.
 */
using System.Collections.Generic;
using OpenCvSharp;

namespace ElvoTra.ParticleScout.ImageViewer;

public static class Transformator
{
    public static Distance TransformDistance(Distance aDistance, TransformationMatrix aMatrix)
    {
        // The origin is transformed alongside the delta because for an affine map T(d) - T(0)
        // equals the linear part applied to d. The two points therefore differ only by scale and
        // rotation, with the translation cancelled.
        ImagePoint point = new ImagePoint(0, 0);
        ImagePoint distance = new ImagePoint(aDistance.DeltaX, aDistance.DeltaY);

        ImagePoint transformedPoint = TransformPoint(point, aMatrix);
        ImagePoint transformedDistance = TransformPoint(distance, aMatrix);
        return new Distance(transformedPoint, transformedDistance);
    }

    public static Transformation CalculateTransformation(ImageSize sourceImageSize, ImageSize targetImageSize,
        ZoomerParameter zoomerParameter)
    {
        // The matrix maps the computed source region onto the whole target, so anything outside
        // that region ends up off-screen.
        ImageRegion sourceBoundingBox = CalculateCutRegionBoundingBox(sourceImageSize, zoomerParameter, targetImageSize);
        Mat transformationMatrix = calculateTransformationMatrix(sourceBoundingBox, targetImageSize);
        return new Transformation(transformationMatrix);
    }

    public static RelativePosition ConvertPointToRelativePoint(ImagePoint point, ImageSize imageSize)
    {
        // Gives fractions of the image size: (200, 150) in an 800x600 image becomes (0.25, 0.25).
        double xRelative = point.X / imageSize.Width;
        double yRelative = point.Y / imageSize.Height;
        return new RelativePosition(xRelative, yRelative);
    }

    public static Mat TransformImage(Mat srcImage, TransformationMatrix transformationMatrix, ImageSize dstResolution,
        Scalar borderColor, InterpolationFlags interpolation = InterpolationFlags.Linear)
    {
        var dstImage = new Mat();
        Size dstSize = new Size(dstResolution.Width, dstResolution.Height);
        // Display pixels that fall outside the source image are filled with borderColor.
        Cv2.WarpAffine(srcImage, dstImage, transformationMatrix.Matrix, dstSize, interpolation, borderValue: borderColor);
        return dstImage;
    }

    public static ImageRegion CalculateCutRegionBoundingBox(ImageSize srcImageSize, ZoomerParameter zoomerParameter,
        ImageSize dstRegion)
    {
        // At zoom factor 2, for example, the cut spans half the source width and height before the
        // aspect correction below.
        double relativeImageSizeResolution = 1.0 / zoomerParameter.ZoomFactor;
        double srcImageRatio = (double)srcImageSize.Width / srcImageSize.Height;
        // This is the display aspect ratio divided by the source aspect ratio; it is 1 when both
        // match.
        double dstRegionRatio = (double)dstRegion.Width / dstRegion.Height / srcImageRatio;

        double cutWidth = srcImageSize.Width * relativeImageSizeResolution;
        double cutHeight = srcImageSize.Height * relativeImageSizeResolution;

        // Only one side is enlarged, so the cut takes the display's aspect ratio without hiding
        // any part of the zoomed area. For a 1000x500 source on an 800x800 display at zoom 1, the
        // ratio is 0.5, and the cut grows from 1000x500 to 1000x1000, leaving bands beyond the
        // image above and below.
        if (dstRegionRatio > 1)
        {
            cutWidth *= dstRegionRatio;
        }
        else
        {
            cutHeight = cutHeight / dstRegionRatio;
        }

        ImageSize cutSize = new ImageSize(cutWidth, cutHeight);
        // The relative zoom center becomes the cut's center in source pixels, e.g. (0.5, 0.5) on
        // 1000x500 gives (500, 250).
        double pixelPositionX = srcImageSize.Width * zoomerParameter.ZoomCenter.XRelative;
        double pixelPositionY = srcImageSize.Height * zoomerParameter.ZoomCenter.YRelative;

        return new ImageRegion(cutSize, new ImagePoint(pixelPositionX, pixelPositionY));
    }

    private static Mat calculateTransformationMatrix(ImageRegion sourceBoundingBox, ImageSize dstResolution)
    {
        double width = sourceBoundingBox.Roi.Width;
        double height = sourceBoundingBox.Roi.Height;
        Point2f center = new Point2f((float)sourceBoundingBox.Center.X, (float)sourceBoundingBox.Center.Y);
        float left = (float)(center.X - width / 2);
        float right = (float)(left + width);
        float top = (float)(center.Y - height / 2);
        float bottom = (float)(top + height);

        // Top-left, top-right and bottom-left corners; three point pairs define an affine map
        // exactly.
        Point2f point1 = new( left, top);
        Point2f point2 = new(right, top);
        Point2f point3 = new( left, bottom);

        List<Point2f> srcTri = new(){point1, point2, point3};

        List<Point2f> dstTri = new List<Point2f>
        {
            new(0, 0), new((float)dstResolution.Width, 0F), new(0, (float)dstResolution.Height)
        };
        // The corners go to (0,0), (W,0) and (0,H) of the display. The resulting 2x3 matrix holds
        // doubles, which TransformPoint relies on.
        return Cv2.GetAffineTransform(srcTri, dstTri);
    }

    public static ImagePoint TransformPoint(ImagePoint point, TransformationMatrix transformationMatrix)
    {
        // The matrix is read as [a b c; d e f] and applied as x' = a*x + b*y + c, y' = d*x + e*y +
        // f. It must hold doubles.
        Mat matrix = transformationMatrix.Matrix;
        double a = matrix.Get<double>(0, 0);
        double b = matrix.Get<double>(0, 1);
        double c = matrix.Get<double>(0, 2);
        double d = matrix.Get<double>(1, 0);
        double e = matrix.Get<double>(1, 1);
        double f = matrix.Get<double>(1, 2);

        double x = point.X * a + point.Y * b + c;
        double y = point.X * d + point.Y * e + f;
        return new ImagePoint(x, y);
    }

    public static TransformationMatrix CalculateTransformationMatrixB2C(Transformation transformationA2B,
        Transformation transformationA2C)
    {
        // The inverse of A-to-B (B to A) is applied first, then A-to-C. The 2x3 matrices are
        // extended to 3x3 because they cannot be multiplied directly, and matrixT2 * matrixT1
        // applies matrixT1 first.
        Mat matrixT1 = convert3x2To3x3(transformationA2B.TransformationMatrixInverse.Matrix);
        Mat matrixT2 = convert3x2To3x3(transformationA2C.TransformationMatrix.Matrix);
        return new TransformationMatrix(convert3x3To3x2(matrixT2 * matrixT1));
    }

    private static Mat convert3x3To3x2(Mat src)
    {
        // Size takes width first, so this is 2 rows by 3 columns. The last row [0 0 1] of the
        // homogeneous matrix is dropped.
        Mat dst = new(new Size(3, 2), src.Type());

        for (int row = 0; row < 2; row++)
        {
            for (int column = 0; column < 3; column++)
            {
                dst.Set(row, column, src.Get<double>(row, column));
            }
        }

        return dst;
    }

    private static Mat convert3x2To3x3(Mat src)
    {
        Mat dst = new(new Size(3, 3), src.Type());

        for (int row = 0; row < 2; row++)
        {
            for (int column = 0; column < 3; column++)
            {
                dst.Set(row, column, src.Get<double>(row, column));
            }
        }

        // This adds the homogeneous row [0 0 1], which keeps the product of two such matrices
        // affine.
        dst.Set(2, 0, 0D);
        dst.Set(2, 1, 0D);
        dst.Set(2, 2, 1D);

        return dst;
    }
}
