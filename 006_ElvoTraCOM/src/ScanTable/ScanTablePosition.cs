/*
 * Immutable X, Y, Z coordinate triple, used as the optional start position of the simulated scan
 * table.
 */
namespace ElvoTra.COM.ScanTable
{
    public class ScanTablePosition
    {
        public ScanTablePosition(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }
}
