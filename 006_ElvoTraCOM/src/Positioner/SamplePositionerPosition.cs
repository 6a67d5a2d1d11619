/*
 * Immutable XY position of the sample positioner; ToString prints both axes with two decimals in
 * micrometres.
 */
namespace ElvoTra.COM.Positioner
{
    public struct SamplePositionerPosition
    {
        public double X { get; }
        public double Y { get; }

        public SamplePositionerPosition(double x, double y)
        {
            X = x;
            Y = y;
        }

        public override string ToString()
        { 
            return $"X: {X:F2}, Y: {Y:F2} [µm]";
        }
    }
}
