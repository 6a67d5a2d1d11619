/*
 * Immutable request for a scan-table move: three target coordinates plus one flag per axis. MoveTo
 * ignores any coordinate whose flag is false and does nothing when all three flags are false.
 */
namespace ElvoTra.COM.ScanTable
{
    public class ScanTableMoveToSettings
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public bool UseX { get; }
        public bool UseY { get; }
        public bool UseZ { get; }

        public ScanTableMoveToSettings(double x, double y, double z, bool useX, bool useY, bool useZ)
        {
            X = x;
            Y = y;
            Z = z;
            UseX = useX;
            UseY = useY;
            UseZ = useZ;
        }
    }
}
