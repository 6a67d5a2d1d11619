using System;

namespace ElvoTra.Base
{
    /// <summary>
    /// A 3x3 matrix stored line by line (row-major). Vectors are row vectors: v * M.
    /// </summary>
    public class ElvoTraMatrix3D
    {
        private readonly double[] m;

        public ElvoTraMatrix3D(double a11, double a12, double a13,
                               double a21, double a22, double a23,
                               double a31, double a32, double a33)
        {
            m = new[] { a11, a12, a13, a21, a22, a23, a31, a32, a33 };
        }

        public ElvoTraMatrix3D(double[] aLineArray)
        {
            if (aLineArray.Length != 9)
            {
                throw new ArgumentException("A 3x3 matrix needs 9 values, got " + aLineArray.Length);
            }
            m = (double[])aLineArray.Clone();
        }

        public double this[int aLine, int aColumn] => m[aLine * 3 + aColumn];

        public double[] GetLineArray() => (double[])m.Clone();

        public static ElvoTraMatrix3D Identity() => new ElvoTraMatrix3D(1, 0, 0, 0, 1, 0, 0, 0, 1);

        public static ElvoTraMatrix3D operator *(ElvoTraMatrix3D a, ElvoTraMatrix3D b)
        {
            var r = new double[9];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    for (int k = 0; k < 3; k++)
                        r[i * 3 + j] += a[i, k] * b[k, j];
            return new ElvoTraMatrix3D(r);
        }

        public static ElvoTraVector3D operator *(ElvoTraVector3D v, ElvoTraMatrix3D a)
        {
            return new ElvoTraVector3D(
                v.X * a[0, 0] + v.Y * a[1, 0] + v.Z * a[2, 0],
                v.X * a[0, 1] + v.Y * a[1, 1] + v.Z * a[2, 1],
                v.X * a[0, 2] + v.Y * a[1, 2] + v.Z * a[2, 2]);
        }

        public double Determinant() =>
            m[0] * (m[4] * m[8] - m[5] * m[7]) - m[1] * (m[3] * m[8] - m[5] * m[6]) + m[2] * (m[3] * m[7] - m[4] * m[6]);

        /// <summary>
        /// Throws for a singular matrix, e.g. a scale with a zero axis.
        /// </summary>
        public ElvoTraMatrix3D Inverse()
        {
            var det = Determinant();
            if (Math.Abs(det) < 1e-300)
            {
                throw new InvalidOperationException("Matrix is singular and can not be inverted");
            }
            return new ElvoTraMatrix3D(
                (m[4] * m[8] - m[5] * m[7]) / det, (m[2] * m[7] - m[1] * m[8]) / det, (m[1] * m[5] - m[2] * m[4]) / det,
                (m[5] * m[6] - m[3] * m[8]) / det, (m[0] * m[8] - m[2] * m[6]) / det, (m[2] * m[3] - m[0] * m[5]) / det,
                (m[3] * m[7] - m[4] * m[6]) / det, (m[1] * m[6] - m[0] * m[7]) / det, (m[0] * m[4] - m[1] * m[3]) / det);
        }
    }
}
