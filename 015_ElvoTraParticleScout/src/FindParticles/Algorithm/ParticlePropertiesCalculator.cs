/*
 * Turns a binary mask into a list of particle measurements. FindParticlesOnMask finds the
 * contours, runs CalcContourPropertiesOrNull on each one in parallel, drops contours that fail its
 * checks, and marks particles that touch a dilated exclusion mask as edge particles. The remaining
 * public methods each compute one geometric measure with OpenCV, or derive one from values that
 * were already computed.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ElvoTra.Base;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.FindParticles.Algorithm;

public static class ParticlePropertiesCalculator
{
    /// <summary>
    /// Minimum bounding-box size, in pixels, for a contour to count as a particle. For example, a
    /// 3×10 box is rejected because its width is below 4.
    /// </summary>
    private static readonly int minParticleWithInPixel = 4;
    private static readonly int minParticleHeightInPixel = 4;

    /// <summary>
    /// The exclusion mask is cloned before it is dilated by one pixel, so the caller's mask is
    /// never changed. The query is lazy, so ToList must run before the method returns, while the
    /// clone has not yet been disposed.
    /// </summary>
    public static List<ParticleProperties> FindParticlesOnMask(ImageMask mask, ImageMask? exclusionMaskOrNull, CancellationToken ct, bool calcCenterPoint)
    {
        var contours = ContourFinder.Calculate(mask).Contours;

        using var exclusionMaskDilatedOrNull = exclusionMaskOrNull?.Clone();
        // A null clone skips dilation, and DoesContourOverlapMask then returns false for every
        // contour.
        exclusionMaskDilatedOrNull?.Value.DilateMask(1);
        var particleProperties = contours
            .AsElvoTraParallel(ct)
            .Select(x => CalcContourPropertiesOrNull(x, calcCenterPoint, mask.Value.Size()))
            .NotNull()
            .Where(x => x.Eccentricity >= 0)
            .Where(x => hasParticleMinSizeInPixel(x.BoundingBox))
            .Select(x => x with {
                IsEdgeParticle = x.IsEdgeParticle
                || DoesContourOverlapMask(x.ContourPoints, x.BoundingBox, exclusionMaskDilatedOrNull)
            });

        return particleProperties.ToList();

        static bool hasParticleMinSizeInPixel(Rect boundingBox) =>
            boundingBox.Width >= minParticleWithInPixel && boundingBox.Height >= minParticleHeightInPixel;
    }

    public static void DilateMask(this Mat aMat, int numberPixel)
    {
        // A radius of 1 gives a 3×3 rectangular kernel, which grows the mask by one pixel in every
        // direction. The dilation is done in place.
        var dilationSize = numberPixel * 2 + 1;
        var element = Cv2.GetStructuringElement(MorphShapes.Rect, new OpenCvSharp.Size(dilationSize, dilationSize));
        Cv2.Dilate(aMat, aMat, element);
    }

    public static bool DoesContourOverlapMask(Point[] contourPoints, Rect contourBoundingBox, ImageMask? exclusionMaskOrNull)
    {
        if (exclusionMaskOrNull == null)
        {
            return false;
        }
        // Creates a view of the exclusion mask limited to the contour's bounding box, so only that
        // area is tested.
        using var exclusionMatAtContourBB = new Mat(exclusionMaskOrNull.Value, contourBoundingBox);
        // Moves the contour into ROI coordinates. For example, point (12,25) in a box at (10,20)
        // becomes (2,5).
        var points = contourPoints.Select(x => new Point(x.X - contourBoundingBox.X, x.Y - contourBoundingBox.Y)).ToArray();
        using var contourMatInsideContourBB = new Mat(exclusionMatAtContourBB.Size(), MatType.CV_8UC1, Scalar.All(0));
        // A thickness of -1 fills the contour, so overlap inside the shape counts as well as
        // overlap on its outline.
        Cv2.DrawContours(contourMatInsideContourBB, new List<IEnumerable<Point>> { points }, contourIdx: 0, Scalar.White, thickness: -1);

        Cv2.BitwiseAnd(exclusionMatAtContourBB, contourMatInsideContourBB, contourMatInsideContourBB);
        // After the AND, any nonzero pixel means the filled contour and the exclusion mask share
        // at least one pixel.
        contourMatInsideContourBB.MinMaxIdx(out _, out var maxVal);
        return maxVal != 0d;
    }

    public static ParticleProperties? CalcContourPropertiesOrNull(Point[] contourPoints, bool calcCenterPoint, Size imageSize)
    {
        var convexHull = CalculateConvexHullPoints(contourPoints);
        var feretDiameters = RotatingCalipers.CalculateFeretDiameters(convexHull);
        if (feretDiameters is null)
        {
            return null;
        }

        // ContourArea is called with oriented set to false, so the area is returned as a positive
        // value whatever the point order.
        double area = CalculateContourArea(contourPoints);
        double convexArea = CalculateContourArea(convexHull);

        var convexPerimeter = CalculatePerimeter(convexHull);

        var circularEquivalentDiameter = CalculateCircularEquivalentDiameter(area);
        var perimeter = CalculatePerimeter(contourPoints);

        var circularity = CalculateCircularity(circularEquivalentDiameter, perimeter);
        var convexity = CalculateConvexity(convexPerimeter, perimeter);
        var solidity = CalculateSolidity(area, convexArea);
        var sphericalEquivalentVolume = CalculateSphericalEquivalentVolume(circularEquivalentDiameter);

        var boundingBox = CalculateBoundingBox(contourPoints);
        Point? center = null;
        if (calcCenterPoint)
        {
            center = CalculateVisualCenterPoint(contourPoints, boundingBox);
        }
        // This value is true when MaskToParticleListAlgorithm reports that the box is not inside
        // the image. It is passed as the last constructor argument.
        var isBoundingRectInsideImage = !MaskToParticleListAlgorithm.IsBoundingRectInsideImage(boundingBox, imageSize);

        return new ParticleProperties(contourPoints, area, CalculatePerimeter(contourPoints),
            convexHull, convexArea, convexPerimeter,
            boundingBox, CalculateMinBoundingBox(contourPoints), feretDiameters.Value,
            center,
            CalculateEccentricity(contourPoints), circularEquivalentDiameter,
            circularity, convexity, solidity, sphericalEquivalentVolume, isBoundingRectInsideImage);
    }

    public static Rect CalculateBoundingBox(Point[] contourPoints) => Cv2.BoundingRect(contourPoints);

    public static MinBoundingBoxParameter CalculateMinBoundingBox(Point[] contourPoints)
    {
        var minBBox = Cv2.MinAreaRect(contourPoints);
        var width = minBBox.Size.Width;
        var height = minBBox.Size.Height;
        var minWidth = Math.Min(width, height);
        var maxWidth = Math.Max(width, height);
        // The ratio is always 1 or less. For example, a 40×10 rotated rectangle gives 10/40 =
        // 0.25.
        double aspectRatio = (double)minWidth / maxWidth;

        return new(minWidth, maxWidth, aspectRatio);
    }

    public static double CalculatePerimeter(Point[] contourPoints) => Cv2.ArcLength(contourPoints, true);

    public static double CalculateContourArea(Point[] contourPoints) => Cv2.ContourArea(contourPoints, false);

    public static Point[] CalculateConvexHullPoints(Point[] contourPoints) => Cv2.ConvexHull(contourPoints, false);

    public static Point CalculateVisualCenterPoint(Point[] contourPoints, Rect boundingRect)
    {
        // Adds a 2-pixel border around the shape. This way zero pixels surround the filled shape,
        // and the distance transform measures distance to the outline rather than to the edge of
        // the image.
        var minX = boundingRect.Left - 2;
        var minY = boundingRect.Top - 2;
        var points = contourPoints.Select(x => new Point(x.X - minX, x.Y - minY)).ToArray();
        using Mat dist = Mat.Zeros(new OpenCvSharp.Size(boundingRect.Width + 4, boundingRect.Height + 4), MatType.CV_8UC1).ToMat();
        Cv2.DrawContours(dist, new List<Point[]>() { points }, 0, color: new(255), thickness: -1);
        Cv2.DistanceTransform(dist, dist, DistanceTypes.L2, DistanceTransformMasks.Mask3);
        // Normalizing does not move the maximum, so maxLoc is still the pixel furthest from the
        // outline.
        Cv2.Normalize(dist, dist, 0, 255, NormTypes.MinMax);

        dist.MinMaxLoc(out _, out _, out _, out Point maxLoc);

        // Converts the point back from padded local coordinates to image coordinates.
        return new(maxLoc.X + minX, maxLoc.Y + minY);
    }

    /// <summary>
    /// This is the diameter of a circle with the same area. For example, an area of 100π gives 20.
    /// </summary>
    public static double CalculateCircularEquivalentDiameter(double contourArea) => 2.0 * Math.Sqrt(contourArea / Math.PI);

    /// <summary>
    /// For a circle the perimeter equals π·d, so the result is 1. Rougher outlines give smaller
    /// values.
    /// </summary>
    public static double CalculateCircularity(double circularEquivalentDiameter, double perimeter) => Math.PI * circularEquivalentDiameter / perimeter;

    public static double CalculateConvexity(double convexPerimeter, double perimeter) => convexPerimeter / perimeter;

    public static double CalculateSolidity(double area, double convexArea) => area / convexArea;

    /// <summary>
    /// This is the volume of a sphere with the given diameter. For example, d = 2 gives 4π/3 ≈
    /// 4.19.
    /// </summary>
    public static double CalculateSphericalEquivalentVolume(double circularEquivalentDiameter) => Math.PI * Math.Pow(circularEquivalentDiameter, 3) / 6;

    public static double CalculateEccentricity(Point[] contourPoints)
    {
        // https://en.wikipedia.org/wiki/Image_moment
        Moments m = Cv2.Moments(contourPoints);
        // l1 and l2 are the sum and difference of the same root term built from the central
        // moments. For a circle, mu20 equals mu02 and mu11 is 0, so l1 equals l2 and the ratio is
        // 1.
        var l1 = m.Mu20 + m.Mu02 + Math.Sqrt(Math.Pow(m.Mu20 - m.Mu02, 2) + 4 * Math.Pow(m.Mu11, 2));
        var l2 = m.Mu20 + m.Mu02 - Math.Sqrt(Math.Pow(m.Mu20 - m.Mu02, 2) + 4 * Math.Pow(m.Mu11, 2));
        // The value -1 marks a zero denominator. FindParticlesOnMask filters these contours out.
        return l2 != 0 ? l1 / l2 : -1;
    }
}
