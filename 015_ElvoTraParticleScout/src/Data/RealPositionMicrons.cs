/*
 * Immutable 3D point in microns with value equality: two positions are equal only when X, Y and Z
 * match exactly.
 */
namespace ElvoTra.ParticleScout.Data
{
    public class RealPositionMicrons
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public RealPositionMicrons(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public override bool Equals(object obj)
        {
            var other = obj as RealPositionMicrons;
            return other != null && other.X == X && other.Y == Y && other.Z == Z;
        }

        public override int GetHashCode()
        {
            // Because the three hashes are XORed, swapped coordinates such as (1, 2, 0) and (2, 1,
            // 0) get the same hash.
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }

        public override string ToString()
        {
            return $"x: {X:F2}, y: {Y:F2}, z: {Z:F2}";
        }
    }
}
