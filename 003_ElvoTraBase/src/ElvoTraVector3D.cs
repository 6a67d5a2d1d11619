using System;

namespace ElvoTra.Base
{
    /// <summary>
    /// A point or direction in 3D, as used by the WIP space transformations.
    /// </summary>
    public class ElvoTraVector3D
    {
        public ElvoTraVector3D(double aX, double aY, double aZ)
        {
            X = aX;
            Y = aY;
            Z = aZ;
        }

        public ElvoTraVector3D(double[] aXYZ) : this(aXYZ[0], aXYZ[1], aXYZ[2])
        {
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static ElvoTraVector3D operator -(ElvoTraVector3D a, ElvoTraVector3D b) => new ElvoTraVector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static ElvoTraVector3D operator +(ElvoTraVector3D a, ElvoTraVector3D b) => new ElvoTraVector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public ElvoTraVector3D VectorProduct(ElvoTraVector3D b) => new ElvoTraVector3D(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public ElvoTraVector3D UnitVector() => new ElvoTraVector3D(X / Length, Y / Length, Z / Length);

        public double[] ToArray() => new[] { X, Y, Z };

        public RealPositionXYZ ToRealPosition() => new RealPositionXYZ(X, Y, Z);

        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ")";
    }
}
