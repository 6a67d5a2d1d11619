/*
 * Maps points from one 3D frame into another, with each frame defined by three points. The
 * constructor turns the source and target triples into an origin plus two edge vectors, and adds
 * their cross product as the third axis. From these it builds a single MathNet CoordinateSystem
 * that aligns the source frame onto the target frame. The instance and static Transform calls then
 * convert positions to MathNet points, apply that system and convert the results back.
 */
using MathNet.Spatial.Euclidean;

namespace ElvoTra.Base.ImageAlgorithm
{
    public class AffineTransformator
    {
        /// <summary>
        /// Built once in the constructor and reused by every instance Transform call.
        /// </summary>
        public readonly CoordinateSystem MappingCS;

        public AffineTransformator(ThreePointPair aTransformation)
        {
            var source = aTransformation.SourcePoints;
            // P1 is the frame origin, and P2 and P3 give the edge vectors. For P1=(0,0,0),
            // P2=(1,0,0), P3=(0,1,0) the x axis is (1,0,0), the y axis is (0,1,0) and their cross
            // product is (0,0,1). The three points must not be collinear, or the cross product is
            // the zero vector.
            Point3D origin = toMathNetPoint(source.P1);
            Vector3D x_axis = origin.VectorTo(toMathNetPoint(source.P2));
            Vector3D y_axis = origin.VectorTo(toMathNetPoint(source.P3));

            var target = aTransformation.TargetPoints;
            Point3D target_origin = toMathNetPoint(target.P1);
            Vector3D target_x_axis = target_origin.VectorTo(toMathNetPoint(target.P2));
            Vector3D target_y_axis = target_origin.VectorTo(toMathNetPoint(target.P3));

            MappingCS = CoordinateSystem.SetToAlignCoordinateSystems(origin, x_axis, y_axis, x_axis.CrossProduct(y_axis), target_origin, target_x_axis, target_y_axis, target_x_axis.CrossProduct(target_y_axis));
        }

        public RealPositionXYZ Transform(RealPositionXY aPositionToTransform)
        {
            return toRealPosition(MappingCS.Transform(toMathNetPoint(aPositionToTransform)));
        }

        public RealPositionXYZ Transform(RealPositionXYZ aPositionToTransform)
        {
            return toRealPosition(MappingCS.Transform(toMathNetPoint(aPositionToTransform)));
        }

        /// <summary>
        /// Builds a fresh transformator on every call, so repeated mappings with one pair should
        /// use an instance instead.
        /// </summary>
        public static RealPositionXYZ Transform(RealPositionXY aPositionToTransform, ThreePointPair aTransformation)
        {
            var transformator = new AffineTransformator(aTransformation);
            return transformator.Transform(aPositionToTransform);
        }

        private static Point3D toMathNetPoint(RealPositionXYZ p)
        {
            return new Point3D(p.X, p.Y, p.Z);
        }
        private static RealPositionXYZ toRealPosition(Point3D p)
        {
            return new RealPositionXYZ(p.X, p.Y, p.Z);
        }
        /// <summary>
        /// A 2D position is placed on the Z=0 plane before mapping.
        /// </summary>
        private static Point3D toMathNetPoint(RealPositionXY p)
        {
            return new Point3D(p.X, p.Y, 0);
        }
    }

    public record ThreePointPair(ThreePoints SourcePoints, ThreePoints TargetPoints);
    public record ThreePoints(RealPositionXYZ P1, RealPositionXYZ P2, RealPositionXYZ P3);
}
