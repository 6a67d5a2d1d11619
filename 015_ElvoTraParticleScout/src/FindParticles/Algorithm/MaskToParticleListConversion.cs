using OpenCvSharp;
using ElvoTra.ParticleScout.Data;

namespace ElvoTra.ParticleScout.FindParticles.Algorithm
{
  /// <summary>
  /// Holds options for turning a mask into particles: edge exclusion and minimum particle width and
  /// height. It also provides a helper that pairs a contour with its particle, a test of whether a
  /// bounding box stays clear of the image frame, and a routine that blacks out every mask
  /// structure reaching a band around an exclusion mask. That routine dilates the exclusion mask,
  /// keeps only the newly added ring, and flood-fills black from each ring pixel that is still set
  /// in the mask.
  /// </summary>
  public class MaskToParticleListSettings
  {
    /// <summary>
    /// Both minimum sizes default to 3 pixels.
    /// </summary>
    public MaskToParticleListSettings(bool excludeEdgeParticles, int minParticleWidthInPixel = 3, int minPartileHeightInPixel = 3)
    {
      ExcludeEdgeParticles = excludeEdgeParticles;
      MinParticleWidthInPixel = minParticleWidthInPixel;
      MinParticleHeightInPixel = minPartileHeightInPixel;
    }

    public bool ExcludeEdgeParticles { get; }
    public int MinParticleWidthInPixel { get; }
    public int MinParticleHeightInPixel { get; }

  }

  public static class MaskToParticleListAlgorithm
  {
    public class ContourAndParticle
    {
      public ContourAndParticle(Point[] aContour, Particle aParticle)
      {
        Contour = aContour;
        Particle = aParticle;
      }

      public Point[] Contour { get; }
      public Particle Particle { get; }
    }

    public static bool IsBoundingRectInsideImage(Rect boundingRect, Size imageSize)
    {
      // This leaves a margin on every side. With an image width of 100, X must be at least 2, and
      // X plus Width must be at most 98. So X=2 and Width=96 passes, while Width=97 reaches 99 and
      // counts as touching.
      if (boundingRect.X <= 1 || boundingRect.Y <= 1 || boundingRect.X + boundingRect.Width >= imageSize.Width - 1 || boundingRect.Y + boundingRect.Height >= imageSize.Height - 1)
      {
        //particle is touching the images border 
        return false;
      }

      return true;
    }

    /// <summary>
    /// The exclusion mask should only contains 0 and 255 values
    /// </summary>
    public static void RemoveAllStructuresTouchingTheBorder(Mat mask, Mat exclusionMask, int distanceToBorder = 0)
    {
      // The kernel grows by two pixels for each unit of distance, so a distance of 0 gives 3x3 and
      // a distance of 2 gives 7x7.
      var structuringElementSize = distanceToBorder * 2 + 3;
      using (var kv2 = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(structuringElementSize, structuringElementSize), new Point(distanceToBorder + 2, distanceToBorder + 2)))
      using (var dilatedExclusionMask = new Mat())
      {
        // A border value of 255 treats pixels outside the image as excluded. The dilation
        // therefore also grows inward from the image frame, and structures at the image edge get
        // removed.
        Cv2.Dilate(exclusionMask, dilatedExclusionMask, kv2, borderValue: new Scalar(255));
        //subtract border to get just the border
        Cv2.BitwiseXor(dilatedExclusionMask, exclusionMask, dilatedExclusionMask);

        using (var nonZeroPoints = new Mat())
        {
          // FindNonZero writes one point per row, so Height is the number of ring pixels.
          Cv2.FindNonZero(dilatedExclusionMask, nonZeroPoints);
          var maskIndexer = new Mat<byte>(mask).GetIndexer();
          var nonZeroMatIndexer = new Mat<Point>(nonZeroPoints).GetIndexer();

          for (int y = 0; y < nonZeroPoints.Height; y++)
          {
            var point = nonZeroMatIndexer[y];
            // Pixels already cleared by an earlier fill read 0 here, so each connected structure
            // is filled only once.
            if (maskIndexer[point.Y, point.X] > 0)
              FillWithBlackOnPoint(mask, point);
          }
        }
      }
    }

    public static void FillWithBlackOnPoint(Mat mask, Point point)
    {
      // With the default zero tolerances and 4-connectivity, the fill spreads over the connected
      // pixels that have the seed's value.
      global::OpenCvSharp.Cv2.FloodFill(mask, new Point(point.X, point.Y), new Scalar(0), out _);
    }
  }
}
