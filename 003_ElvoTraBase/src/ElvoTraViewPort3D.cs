using System;

namespace ElvoTra.Base
{
    /// <summary>
    /// Scale of one model (pixel) step along each axis, in world units (µm).
    /// </summary>
    public record Scale3D(double X, double Y, double Z);

    /// <summary>
    /// A position in model (pixel) coordinates.
    /// </summary>
    public record PixelPositionXYZ(double X, double Y, double Z);

    /// <summary>
    /// Maps model (pixel) coordinates to world coordinates:
    /// world = WorldOrigin + (model - ModelOrigin) * Scale * Rotation, with row vectors, so line i
    /// of Rotation is the world direction of model axis i.
    /// </summary>
    public class ElvoTraViewPort3D
    {
        public ElvoTraViewPort3D(ElvoTraMatrix3D aScale, ElvoTraMatrix3D aRotation, ElvoTraVector3D aModelOrigin, ElvoTraVector3D aWorldOrigin)
        {
            Scale = aScale;
            Rotation = aRotation;
            ModelOrigin = aModelOrigin;
            WorldOrigin = aWorldOrigin;
        }

        public ElvoTraViewPort3D(Scale3D aScale, RotationAngles aRotation, PixelPositionXYZ aModelOrigin, RealPositionXYZ aWorldOrigin)
            : this(CreateScaleMatrix(aScale.X, aScale.Y, aScale.Z), CreateRotationMatrix(aRotation),
                  new ElvoTraVector3D(aModelOrigin.X, aModelOrigin.Y, aModelOrigin.Z),
                  new ElvoTraVector3D(aWorldOrigin.X, aWorldOrigin.Y, aWorldOrigin.Z))
        {
        }

        public ElvoTraMatrix3D Scale { get; }
        public ElvoTraMatrix3D Rotation { get; }
        public ElvoTraVector3D ModelOrigin { get; }
        public ElvoTraVector3D WorldOrigin { get; }

        public ElvoTraVector3D ModelToWorld(double aX, double aY, double aZ) => ModelToWorld(new ElvoTraVector3D(aX, aY, aZ));

        public ElvoTraVector3D ModelToWorld(ElvoTraVector3D aModel) => WorldOrigin + (aModel - ModelOrigin) * (Scale * Rotation);

        public ElvoTraVector3D WorldToModel(double aX, double aY, double aZ) => WorldToModel(new ElvoTraVector3D(aX, aY, aZ));

        public ElvoTraVector3D WorldToModel(ElvoTraVector3D aWorld) => ModelOrigin + (aWorld - WorldOrigin) * (Scale * Rotation).Inverse();

        /// <summary>
        /// Model and world coordinates are the same.
        /// </summary>
        public static ElvoTraViewPort3D CreatePixelTrans() =>
            new ElvoTraViewPort3D(ElvoTraMatrix3D.Identity(), ElvoTraMatrix3D.Identity(), new ElvoTraVector3D(0, 0, 0), new ElvoTraVector3D(0, 0, 0));

        public static ElvoTraMatrix3D CreateScaleMatrix(double aX, double aY, double aZ) => new ElvoTraMatrix3D(aX, 0, 0, 0, aY, 0, 0, 0, aZ);

        /// <summary>
        /// Rotates about X by Alpha, then about Y by Beta, then about Z by Gamma.
        /// </summary>
        public static ElvoTraMatrix3D CreateRotationMatrix(RotationAngles aAngles)
        {
            double alpha = aAngles.AlphaDegrees * Math.PI / 180, beta = aAngles.BetaDegrees * Math.PI / 180, gamma = aAngles.GammaDegrees * Math.PI / 180;
            double ca = Math.Cos(alpha), sa = Math.Sin(alpha);
            double cb = Math.Cos(beta), sb = Math.Sin(beta);
            double cg = Math.Cos(gamma), sg = Math.Sin(gamma);
            var rx = new ElvoTraMatrix3D(1, 0, 0, 0, ca, sa, 0, -sa, ca);
            var ry = new ElvoTraMatrix3D(cb, 0, -sb, 0, 1, 0, sb, 0, cb);
            var rz = new ElvoTraMatrix3D(cg, sg, 0, -sg, cg, 0, 0, 0, 1);
            return rx * ry * rz;
        }

        /// <summary>
        /// The first line is the unit direction from aStart to aStop; the other two complete a
        /// right-handed orthonormal basis. A line along X gives the identity.
        /// </summary>
        public static ElvoTraMatrix3D CreateRotationBy2Points(double[] aStart, double[] aStop)
        {
            var direction = (new ElvoTraVector3D(aStop) - new ElvoTraVector3D(aStart)).UnitVector();
            // The helper axis must not be parallel to the line: Z unless the line runs along Z.
            var helper = Math.Abs(direction.Z) > 0.9 ? new ElvoTraVector3D(0, 1, 0) : new ElvoTraVector3D(0, 0, 1);
            var second = helper.VectorProduct(direction).UnitVector();
            var third = direction.VectorProduct(second);
            return new ElvoTraMatrix3D(direction.X, direction.Y, direction.Z,
                                       second.X, second.Y, second.Z,
                                       third.X, third.Y, third.Z);
        }
    }
}
