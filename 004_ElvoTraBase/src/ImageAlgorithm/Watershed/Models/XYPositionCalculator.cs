/*
 * Converts a flat row-major pixel index to x and y for a given width; for example, 1234 with width
 * 100 gives x 34 and y 12. Width must not be zero.
 */
namespace ElvoTra.Base.ImageAlgorithm.Watershed.Models
{
    public static class XYPositionCalculator
    {
        public static int CalculateXPositionFromIndex(int index, int width)
        {
            return index % width;
        }

        public static int CalculateYPositionFromIndex(int index, int width)
        {
            return index / width;
        }
    }
}
