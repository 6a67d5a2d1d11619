using System;
using System.Linq;

namespace ElvoTra.ImportExportExchange
{
    /// <summary>
    /// Transformation of an entity (i.e. a cube) with spatial coordinates
    /// </summary>
    public class SpaceTransformation : TransformationBase
    {
        /// <summary>
        /// Threshold below which a cross-product length counts as zero, that is, two directions
        /// count as parallel. It is absolute, so very short direction vectors can fall below it
        /// even when they are not parallel.
        /// </summary>
        private const double VectorZeroLength = 1e-30;

        /// <summary>
        /// Position of left, upper,front pixels center position
        /// </summary>
        public readonly double[] FirstPixelPosition;

        /// <summary>
        /// Direction of scanning first-axis
        /// </summary>
        public readonly double[] FirstDirection;

        /// <summary>
        /// Direction of scanning second-axis
        /// </summary>
        public readonly double[] SecondDirection;

        /// <summary>
        /// Direction of scanning third-axis
        /// </summary>
        public readonly double[] ThirdDirection;

        /// <summary>
        /// Name of this Transformation
        /// </summary>
        public const string TransformationName = "SpaceTransformation";

        /// <summary>
        /// Create a cube-transformation from arguments
        /// </summary>
        /// <param name="size">Size of cube</param>
        /// <param name="firstPixelPosition">Position of left, upper,front pixels center position</param>
        /// <param name="firstDirection">Direction of scanning first-axis</param>
        /// <param name="secondDirection">Direction of scanning second-axis</param>
        /// <param name="thirdDirection">Direction of scanning third-axis</param>
        /// <returns>New Instance</returns>
        public static SpaceTransformation CubeTransformation(
            CubeSize size,
            double[] firstPixelPosition,
            double[] firstDirection,
            double[] secondDirection,
            double[] thirdDirection)
        {
            return new SpaceTransformation(size, firstPixelPosition, firstDirection, secondDirection, thirdDirection);
        }

        /// <summary>
        /// Create a image-transformation from arguments
        /// </summary>
        /// <param name="size">Size of image</param>
        /// <param name="firstPixelPosition">Position of left, upper pixels center position</param>
        /// <param name="firstDirection">Direction of scanning first-axis. Both Directions must be set or not set</param>
        /// <param name="secondDirection">Direction of scanning second-axis. Both Directions must be set or not set</param>
        /// <returns>New Instance</returns>
        public static SpaceTransformation ImageTransformation(
            ImageSize size,
            double[] firstPixelPosition,
            double[] firstDirection = null,
            double[] secondDirection = null)
        {
            // Either both scan directions are given or neither; a single direction would leave the
            // image plane undefined.
            if ((firstDirection == null && secondDirection != null) || (firstDirection != null && secondDirection == null))
            {
                throw new ArgumentException("Both scan directions must be set");
            }

            // An image is a cube with SizeZ 1 and no third direction. Missing directions default
            // to the unit x axis (1,0,0) and the unit y axis (0,1,0).
            return new SpaceTransformation(new CubeSize(size.SizeX, size.SizeY, 1), firstPixelPosition, (firstDirection == null) ? new[] { 1.0, 0, 0 } : firstDirection, (secondDirection == null) ? new[] { 0, 1.0, 0 } : secondDirection, null);
        }

        /// <summary>
        /// Create a line-transformation from arguments
        /// </summary>
        /// <param name="linePoints">Number of points of line</param>
        /// <param name="firstPixelPosition">Position of left pixels center position</param>
        /// <param name="firstDirection">Direction of scanning first-axis.</param>
        /// <returns>New Instance</returns>
        public static SpaceTransformation LineTransformation(
            int linePoints,
            double[] firstPixelPosition,
            double[] firstDirection)
        {
            // A line has extent only along the first axis, so only the first direction is kept; Y
            // and Z sizes are 1.
            return new SpaceTransformation(new CubeSize(linePoints, 1, 1), firstPixelPosition, firstDirection, null, null);
        }

        /// <summary>
        /// Create a point-transformation from arguments
        /// </summary>
        /// <param name="aPosition">Position of point</param>
        /// <returns>New Instance</returns>
        public static SpaceTransformation PointTransformation(double[] aPosition)
        {
            // A single point has size 1x1x1 and needs no scan directions at all.
            return new SpaceTransformation(new CubeSize(1, 1, 1), aPosition, null, null, null);
        }

        /// <summary>
        /// Create instance of SpaceTransformation with arguments
        /// </summary>
        /// <param name="size">Size of entity</param>
        /// <param name="firstPixelPosition">Position of left, upper,front pixels center position</param>
        /// <param name="firstDirection">Direction of scanning first-axis (only, when dimension >= 1)</param>
        /// <param name="secondDirection">Direction of scanning second-axis (only, when dimension >= 2)</param>
        /// <param name="thirdDirection">Direction of scanning third-axis (only, when dimension == 3)</param>
        public SpaceTransformation(CubeSize size, double[] firstPixelPosition, double[] firstDirection = null, double[] secondDirection = null, double[] thirdDirection = null) : base(new[] { size.SizeX, size.SizeY, size.SizeZ })
        {
            // Positions are always three-dimensional, even for lines and points.
            if (firstPixelPosition.Length != 3)
            {
                throw new ArgumentException("firstPixelPosition must be 3 long");
            }

            // Directions must be given in order: a second or third direction is only allowed when
            // all earlier ones are present. For example, first and third without second is
            // rejected by the next check.
            if (firstDirection == null)
            {
                if (secondDirection != null || thirdDirection != null)
                {
                    throw new ArgumentException("firstDirection must be defined, when defining second- or third Direction");
                }
            }

            if (secondDirection == null)
            {
                if (thirdDirection != null)
                {
                    throw new ArgumentException("secondDirection must be defined, when defining thirdDirection");
                }
            }

            // Length checks run before the parallel check because the cross product below needs
            // 3-long vectors.
            ThrowWhenAnyScanDirectionIsNot3Long(firstDirection, secondDirection, thirdDirection);

            // Arrays are stored by reference, not copied, so the caller should not modify them
            // afterwards.
            FirstPixelPosition = firstPixelPosition;
            FirstDirection = firstDirection;
            SecondDirection = secondDirection;
            ThirdDirection = thirdDirection;

            // Any two given directions must span a plane. For example, (1,0,0) and (2,0,0) give a
            // zero cross product and are rejected.
            ThrowWhenAnyScanDirectionsAreParallel(FirstDirection, SecondDirection, ThirdDirection);
        }

        /// <summary>
        /// Size of entity
        /// </summary>
        public CubeSize CubeSize => new CubeSize(DimensionSizes.ElementAt(0), DimensionSizes.ElementAt(1), DimensionSizes.ElementAt(2));

        /// <summary>
        /// Name of this Transformation
        /// </summary>
        public override string Name => TransformationName;

        /// <summary>
        /// Computer cross-product of 3-long vectors
        /// </summary>
        /// <param name="a">Vector A</param>
        /// <param name="b">Vector B</param>
        /// <returns>Vector A x Vector B</returns>
        private static double[] crossProduct3d(double[] a, double[] b)
        {
            if (a.Length != 3 || b.Length != 3)
            {
                throw new ArgumentException($"Cannot compute cross-product of {a.Length}- and {b.Length}-Vector");
            }

            // Standard right-handed cross product; its length is zero exactly when a and b are
            // parallel or either is zero. For example, (1,0,0) x (0,1,0) = (0,0,1).
            return new[]
            {
                (a[1]*b[2] - a[2]*b[1]),
                (a[2]*b[0] - a[0]*b[2]),
                (a[0]*b[1] - a[1]*b[0])
            };
        }

        /// <summary>
        /// Get length if N-long vector
        /// </summary>
        /// <param name="a">Vector to get length from</param>
        /// <returns>Length of Vector</returns>
        private static double vectorLength(double[] a)
        {
            // Euclidean length; an empty vector gives 0.
            return Math.Sqrt(a.Select(aA => aA * aA).Sum());
        }

        /// <summary>
        /// Throw exception when any given direction is not 3 long
        /// </summary>
        /// <param name="d1">Direction #1</param>
        /// <param name="d2">Direction #2</param>
        /// <param name="d3">Direction #3</param>
        private static void ThrowWhenAnyScanDirectionIsNot3Long(double[] d1, double[] d2, double[] d3)
        {
            if (d1 != null)
            {
                if (d1.Length != 3)
                {
                    throw new ArgumentException("firstDirection must be 3 long");
                }
            }

            if (d2 != null)
            {
                if (d2.Length != 3)
                {
                    throw new ArgumentException("secondDirection must be 3 long");
                }
            }

            if (d3 != null)
            {
                if (d3.Length != 3)
                {
                    throw new ArgumentException("thirdDirection must be 3 long");
                }
            }
        }

        /// <summary>
        /// Validate that given directions are not parallel
        /// </summary>
        /// <param name="d1">Direction #1</param>
        /// <param name="d2">Direction #2</param>
        /// <param name="d3">Direction #3</param>
        private static void ThrowWhenAnyScanDirectionsAreParallel(double[] d1, double[] d2, double[] d3)
        {
            // Only pairs where both directions exist are compared; null directions are skipped. A
            // zero-length direction is parallel to everything and fails here.
            if (d1 != null && d2 != null)
            {
                // check for parallelism
                double[] d1XD2 = crossProduct3d(d1, d2);
                if (vectorLength(d1XD2) < VectorZeroLength)
                {
                    throw new ArgumentException("firstDirection must not be parallel to secondDirection");
                }
            }

            if (d1 != null && d3 != null)
            {
                double[] d1XD3 = crossProduct3d(d1, d3);
                if (vectorLength(d1XD3) < VectorZeroLength)
                {
                    throw new ArgumentException("firstDirection must not be parallel to thirdDirection");
                }
            }

            if (d2 != null && d3 != null)
            {
                double[] d2XD3 = crossProduct3d(d2, d3);
                if (vectorLength(d2XD3) < VectorZeroLength)
                {
                    throw new ArgumentException("secondDirection must not be parallel to thirdDirection");
                }
            }
        }
    }
}
