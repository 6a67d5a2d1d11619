/*
 * Maps a value between a bottom and a top bound to an integer color taken from a fixed table.
 */
using ElvoTra.Base;

namespace ElvoTra.SpectroscopyClient.CCDCameraImage
{
    internal class ColorTable
    {
        private readonly int[] values;
        private readonly int size;

        public ColorTable(int[] aValues)
        {
            values = aValues;
            size = values.Length;
        }

        public int GetIntColorForRatio(double aValue, double aBottomValue, double aTopValue)
        {
            double ratio = ValueMapping.MapValueInRange(aValue, new DoubleRange(aBottomValue, aTopValue), new DoubleRange(0, 1));
            // Clamping keeps out-of-range values at the first or last entry; with 256 entries a
            // ratio of 0.5 gives index (int)(0.5 * 255) = 127.
            ratio = System.Math.Max(0, System.Math.Min(1.0, ratio));
            int index = (int)(ratio * (size - 1));
            return values[index];
        }
    }
}
