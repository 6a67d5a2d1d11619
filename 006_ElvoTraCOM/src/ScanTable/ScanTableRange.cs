/*
 * Immutable holder of the three scan table axis ranges, set once through the constructor.
 */
namespace ElvoTra.COM.ScanTable
{
    public class ScanTableRange
    {
        public ScanTableRange(double aRangeX, double aRangeY, double aRangeZ)
        {
            RangeX = aRangeX;
            RangeY = aRangeY;
            RangeZ = aRangeZ;
        }

        public double RangeX { get; }
        public double RangeY { get; }
        public double RangeZ { get; }
    }
}
